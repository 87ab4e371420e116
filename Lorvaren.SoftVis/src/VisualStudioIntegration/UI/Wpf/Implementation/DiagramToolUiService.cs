/*
 * Sits between the diagram entity and the WPF controls of the tool window. The constructor wires a
 * viewport view model, a tool view model and a UI updater around the entity. It then routes the
 * viewport's user actions back to the entity, and sends the tool view model's requests out through
 * the command properties and events the host sets. Diagram changes arrive through InitializeAsync
 * and Update, possibly on other threads. RunOnUiThread hands them to the dispatcher captured at
 * construction, where the updater applies them and the status bar is refreshed.
 * CreateDiagramImageAsync renders export copies of the current shapes onto a frozen bitmap.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Lorvaren.SoftVis.Diagramming.Definition;
using Lorvaren.SoftVis.Diagramming.Implementation;
using Lorvaren.SoftVis.Diagramming.Implementation.ModelBased;
using Lorvaren.SoftVis.Geometry;
using Lorvaren.SoftVis.Modeling.Definition;
using Lorvaren.SoftVis.UI.Diagramming.Viewport;
using Lorvaren.SoftVis.UI.Wpf;
using Lorvaren.SoftVis.UI.Wpf.ContextMenus;
using Lorvaren.SoftVis.UI.Wpf.ViewModels;
using Lorvaren.SoftVis.UI.Wpf.ViewModels.Updaters;
using Lorvaren.SoftVis.UI.Wpf.Views;
using Lorvaren.SoftVis.VisualStudioIntegration.App;
using Lorvaren.SoftVis.VisualStudioIntegration.Diagramming;
using Lorvaren.SoftVis.VisualStudioIntegration.Licensing;
using Lorvaren.SoftVis.VisualStudioIntegration.UI.Wpf.Implementation.DiagramUi.ViewModels;
using Lorvaren.SoftVis.VisualStudioIntegration.UI.Wpf.Implementation.DiagramUi.Views;
using Lorvaren.SoftVis.VisualStudioIntegration.UI.Wpf.Implementation.Panels.GetStarted;
using Lorvaren.SoftVis.VisualStudioIntegration.UI.Wpf.Implementation.Panels.StatusBar;
using Lorvaren.Util.Progress;
using Lorvaren.Util.UI.Wpf.Commands;
using Lorvaren.Util.UI.Wpf.ViewModels;

namespace Lorvaren.SoftVis.VisualStudioIntegration.UI.Wpf.Implementation
{
    /// <summary>
    /// The WPF UI of the diagram tool window: builds the window's view models and control, keeps them in step with
    /// the diagram (as its updater) and applies what the user does on the nodes to the diagram entity.
    /// Must be created on the UI thread; calls from other threads are passed to it.
    /// </summary>
    public sealed class DiagramToolUiService : IDiagramToolUiService, IDiagramImageCreator
    {
        /// <summary>
        /// Zoom bounds and step handed to the ViewportViewModel; the initial zoom comes from
        /// AppDefaults instead.
        /// </summary>
        private const double MinZoom = 0.1;
        private const double MaxZoom = 4;
        private const double ZoomIncrement = 0.1;

        private readonly Dispatcher _dispatcher;
        private readonly IRoslynModelPresenterDiagramEntity _diagramEntity;
        private readonly DiagramToolViewModel _diagramToolViewModel;
        private readonly RoslynDiagramViewportViewModel _diagramViewportViewModel;
        /// <summary>
        /// Applies diagram states and event batches to the viewport view model, building headers
        /// and connector extensions through the Roslyn factories given to it.
        /// </summary>
        private readonly DiagramUiUpdater _diagramUiUpdater;

        public DiagramToolUiService(IRoslynModelPresenterDiagramEntity diagramEntity, IAboutPanelViewModel aboutPanelViewModel)
        {
            _dispatcher = Dispatcher.CurrentDispatcher;
            _diagramEntity = diagramEntity;
            // Taken from the entity's state at construction time and shared by both node arrangers
            // and the header factory.
            var diagramFeatureProvider = diagramEntity.CurrentState.DiagramFeatureProvider;

            // The context menu callback reads UpdateDiagramNodeFromSource when a menu item is
            // clicked, not now. This lets the host set the command after construction; while it is
            // null the click does nothing.
            _diagramViewportViewModel = new RoslynDiagramViewportViewModel(
                new UndisplayedRelatedModelNodeProvider(),
                new RelatedNodeItemViewModelFactory(),
                new ViewportViewModel(MinZoom, MaxZoom, initialZoom: AppDefaults.InitialZoom, ZoomIncrement),
                new MiniButtonFocusManager(),
                new GroupDiagramNodeArranger(diagramFeatureProvider),
                new NonGroupDiagramNodeArranger(diagramFeatureProvider),
                new RoslynDiagramNodeContextMenuProvider(nodeId => UpdateDiagramNodeFromSource?.Execute(nodeId)));

            _diagramToolViewModel = new DiagramToolViewModel(diagramEntity, _diagramViewportViewModel,
                new AutoHidePopupTextViewModel(), new StatusBarViewModel(), new GetStartedPanelViewModel(), aboutPanelViewModel);

            var nodeHeaderUiFactory = new RoslynDiagramNodeHeaderViewModelFactory(diagramFeatureProvider);
            var connectorExtensionUiFactory = new RoslynDiagramConnectorExtensionViewModelFactory(diagramEntity, new RoslynModelToUiTranslator());
            // The updater creates headers and connector extensions through these factories' Create
            // methods; the connector factory falls back to the entity's current state for
            // connectors without a descriptor.
            _diagramUiUpdater = new DiagramUiUpdater(_diagramViewportViewModel, new RoslynConnectorAppearanceResolver(),
                nodeHeaderUiFactory.Create, connectorExtensionUiFactory.Create);

            DiagramToolControl = new DiagramToolControl { DataContext = _diagramToolViewModel };
            // Default export resolution; at 300 dpi CreateDiagramImageAsync scales by 300 / 96 =
            // 3.125.
            ImageExportDpi = new Dpi(300);

            // The handlers below read the command properties and the events at the time they fire,
            // so the host may assign them later; while one is unassigned, its request is a no-op.
            SubscribeToViewportEvents();
            _diagramToolViewModel.ClearModelRequested += () => ClearModel?.Execute();
            _diagramToolViewModel.NodeDescriptionVisibilityChanged += i => NodeDescriptionVisibilityChanged?.Invoke(i);
            _diagramToolViewModel.SolutionItemsDropped += (solutionItems, point) => AddSolutionExplorerItemsToDiagram?.Execute((solutionItems, point));
            _diagramToolViewModel.LoadDiagramCommand = new DelegateCommand(() => LoadDiagramCommand?.Execute());
        }

        public SolutionItemsAndPointDelegateCommand AddSolutionExplorerItemsToDiagram { get; set; }
        public DelegateCommand ClearModel { get; set; }
        public DelegateCommand LoadDiagramCommand { get; set; }
        public DelegateCommand<DiagramNodeId> UpdateDiagramNodeFromSource { get; set; }

        public event Action<bool> NodeDescriptionVisibilityChanged;

        /// <summary>
        /// Model nodes picked on a node (e.g. from its related-node list) to be added around a point.
        /// </summary>
        public event Action<IReadOnlyCollection<ModelNodeId>, Point2D, DiagramNodeId> ShowModelNodesRequested;

        public object DiagramToolControl { get; }
        public double ExportedImageMargin => 10;
        public Dpi ImageExportDpi { get; set; }

        /// <summary>
        /// The window's check box sets it as well; the view model raises NodeDescriptionVisibilityChanged on each change.
        /// </summary>
        public bool AreNodeDescriptionsVisible
        {
            get { return _diagramToolViewModel.AreNodeDescriptionsVisible; }
            set { _diagramToolViewModel.AreNodeDescriptionsVisible = value; }
        }

        public Rect2D ViewportRect => _diagramViewportViewModel.ViewportRect;

        /// <summary>
        /// Licensing enables the window and sets its watermark and status text.
        /// </summary>
        public void UpdateLicensingInfo(LicensingInfo licensingInfo) => _diagramToolViewModel.UpdateLicensingInfo(licensingInfo);

        /// <summary>
        /// The returned task is already completed on return. The UI work goes through
        /// RunOnUiThread, which blocks a caller on another thread until the dispatcher has run it.
        /// </summary>
        public Task InitializeAsync(IDiagramState diagramState, CancellationToken cancellationToken)
        {
            RunOnUiThread(() =>
            {
                _diagramUiUpdater.InitializeAsync(diagramState, cancellationToken);
                // Once the updater has taken the state, the status bar sizes and the description
                // check box are refreshed from it.
                _diagramToolViewModel.RefreshStatusBar();
                _diagramToolViewModel.ShowAreNodeDescriptionsVisibleOfDiagram();
            });
            return Task.CompletedTask;
        }

        public void Update(DiagramEventBatch diagramEventBatch, CancellationToken cancellationToken)
        {
            RunOnUiThread(() =>
            {
                // Every batch is followed by a status bar refresh, so the shown diagram and model
                // sizes follow each batch.
                _diagramUiUpdater.Update(diagramEventBatch, cancellationToken);
                _diagramToolViewModel.RefreshStatusBar();
            });
        }

        public void SelectNodes(IEnumerable<DiagramNodeId> nodeIds, bool focusFirstNode = true)
            => RunOnUiThread(() => _diagramViewportViewModel.SelectNodes(nodeIds, focusFirstNode));

        public void FollowDiagramNodes(IReadOnlyCollection<DiagramNodeId> nodeIds, IDiagramState diagramState)
            => RunOnUiThread(() => _diagramViewportViewModel.FollowDiagramNodes(nodeIds, diagramState));

        public void ClearDiagramUi()
        {
            RunOnUiThread(() =>
            {
                _diagramUiUpdater.Clear();
                _diagramToolViewModel.Clear();
            });
        }

        /// <summary>
        /// Renders copies of the shapes (without mini buttons) onto a bitmap that bounds the diagram plus the margin.
        /// Runs on the UI thread.
        /// </summary>
        public async Task<BitmapSource> CreateDiagramImageAsync(double dpi, double margin, IProgress<StepProgress> progress,
            CancellationToken cancellationToken)
        {
            // Progress goes 0 of 3 at start, 1 once the copies are built, 2 after layout, 3 once
            // rendered. A null progress is allowed.
            const int totalSteps = 3;
            progress?.Report(new StepProgress(0, totalSteps));

            // The diagram's bounding rect sets both the image size and the offset that moves its
            // top-left corner to (margin, margin).
            var diagramRect = _diagramEntity.CurrentState.Rect;
            // The list order is the order the image view model receives: every connector first,
            // then nodes by ascending HierarchyLevel. Clones keep the live view models out of the
            // image control.
            var shapes = _diagramViewportViewModel.DiagramConnectorViewModels.Cast<DiagramShapeViewModelBase>()
                .Concat(_diagramViewportViewModel.DiagramNodeViewModels.OrderBy(i => i.HierarchyLevel))
                .Select(i => i.CloneForImageExport())
                .ToList();
            // Offset example: a rect with Left = -40, Top = 25 and margin 10 gives the vector (50,
            // -15), which puts the rect's corner at (10, 10).
            var imageControl = new DiagramImageControl
            {
                DataContext = new DiagramImageViewModel(shapes, new Vector2D(margin - diagramRect.Left, margin - diagramRect.Top))
            };
            progress?.Report(new StepProgress(1, totalSteps));
            cancellationToken.ThrowIfCancellationRequested();

            // The control is measured and arranged by hand because it is not added to any window
            // here. A 500 x 300 rect with margin 10 gives a 520 x 320 layout size.
            var imageSize = new Size(diagramRect.Width + 2 * margin, diagramRect.Height + 2 * margin);
            imageControl.Measure(imageSize);
            imageControl.Arrange(new Rect(imageSize));
            imageControl.UpdateLayout();
            // Lets the bindings and templates of the copies settle before rendering.
            await Task.Yield();
            progress?.Report(new StepProgress(2, totalSteps));
            cancellationToken.ThrowIfCancellationRequested();

            // WPF units are 1/96 inch, so pixels = units * dpi / 96, rounded up. For example, 520
            // x 320 at 300 dpi gives 1625 x 1000 pixels.
            var scale = dpi / 96;
            var bitmap = new RenderTargetBitmap((int)Math.Ceiling(imageSize.Width * scale), (int)Math.Ceiling(imageSize.Height * scale),
                dpi, dpi, PixelFormats.Pbgra32);
            bitmap.Render(imageControl);
            // Freezing makes the bitmap read-only and usable from threads other than the UI
            // thread.
            bitmap.Freeze();
            progress?.Report(new StepProgress(3, totalSteps));

            return bitmap;
        }

        /// <summary>
        /// Runs the action inline on the dispatcher's thread. From any other thread,
        /// Dispatcher.Invoke queues it and blocks the caller until it has run, so the caller sees
        /// its effects on return and gets its exceptions.
        /// </summary>
        private void RunOnUiThread(Action action)
        {
            if (_dispatcher.CheckAccess())
                action();
            else
                _dispatcher.Invoke(action);
        }

        /// <summary>
        /// Turns the viewport's user actions into entity calls. Drag and resize pass isFinished
        /// through, so the entity can tell ongoing moves from the final one.
        /// ShowModelNodesRequested is only re-raised for the host.
        /// </summary>
        private void SubscribeToViewportEvents()
        {
            _diagramViewportViewModel.RemoveDiagramNodeRequested += _diagramEntity.RemoveNode;
            _diagramViewportViewModel.DiagramNodePinStateChanged += (nodeId, isPinned) => _diagramEntity.UpdateNodePinState(nodeId, isPinned);
            _diagramViewportViewModel.DiagramNodeDragged += (nodeId, dragVector, isFinished) => _diagramEntity.DragNodeBy(nodeId, dragVector, isFinished);
            _diagramViewportViewModel.DiagramNodesResized += (arrangements, isFinished) => _diagramEntity.DragResizeNodesTo(arrangements, isFinished);
            _diagramViewportViewModel.DiagramNodePreferredHeaderSizeChanged += _diagramEntity.UpdatePreferredHeaderSize;
            _diagramViewportViewModel.ShowModelNodesRequested += (modelNodeIds, nodeCenter, initiatorNodeId) =>
                ShowModelNodesRequested?.Invoke(modelNodeIds, nodeCenter, initiatorNodeId);
        }
    }
}
