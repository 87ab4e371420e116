/*
 * Presents one diagram in the tool window and keeps its view state in step with an
 * IRoslynModelPresenterDiagramEntity. The Get Started panel is shown only while the diagram is
 * empty and the view is enabled. Emptiness comes from the entity's StateChanged batches, and the
 * enabled flag comes from licensing info through UpdateLicensingInfo. Turning node descriptions on
 * or off writes the flag into the entity and into each node payload, while
 * ShowAreNodeDescriptionsVisibleOfDiagram only reads the flag back. Clear requests from the status
 * bar and solution items dropped through SolutionItemsDroppedCommand are passed on unchanged as
 * this class's own events.
 */
using Lorvaren.SoftVis.Diagramming.Definition;
using Lorvaren.SoftVis.Diagramming.Definition.ModelBased;
using Lorvaren.SoftVis.Geometry;
using Lorvaren.SoftVis.UI;
using Lorvaren.SoftVis.UI.Wpf;
using Lorvaren.SoftVis.UI.Wpf.ViewModels;
using Lorvaren.SoftVis.VisualStudioIntegration.Diagramming;
using Lorvaren.SoftVis.VisualStudioIntegration.Licensing;
using Lorvaren.SoftVis.VisualStudioIntegration.UI.Wpf.Implementation.Panels.GetStarted;
using Lorvaren.Util;
using Lorvaren.Util.UI.Wpf;
using Lorvaren.Util.UI.Wpf.Commands;
using Lorvaren.Util.UI.Wpf.ViewModels;
using System;
using System.Collections.Generic;

namespace Lorvaren.SoftVis.VisualStudioIntegration.UI.Wpf.Implementation.DiagramUi.ViewModels
{
    /// <summary>
    /// Represents a diagram in the diagram tool window.
    /// </summary>
    public sealed class DiagramToolViewModel : DiagramViewModel
    {
        /// <summary>
        /// The entity's CurrentState is read for the status bar, the description flag and the node
        /// payloads, and its StateChanged event sets _isDiagramEmpty.
        /// </summary>
        private readonly IRoslynModelPresenterDiagramEntity _diagramEntity;
        private bool _isEnabled;
        /// <summary>
        /// Together with _isEnabled, this decides GetStartedPanelViewModel.IsVisible in
        /// UpdateIsGetStartedPanelVisible.
        /// </summary>
        private bool _isDiagramEmpty;
        private string _watermarkText;
        private bool _areNodeDescriptionsVisible;

        public event Action ClearModelRequested;
        public event Action<bool> NodeDescriptionVisibilityChanged;
        public event Action<IReadOnlyCollection<SolutionItemSpecification>, Point2D> SolutionItemsDropped;

        public IAboutPanelViewModel AboutPanelViewModel { get; }
        public GetStartedPanelViewModel GetStartedPanelViewModel { get; }
        public IStatusBarViewModel StatusBarViewModel { get; }
        public SolutionItemsAndPointDelegateCommand SolutionItemsDroppedCommand { get; }

        public DiagramToolViewModel(IRoslynModelPresenterDiagramEntity diagramEntity, IDiagramViewportUi diagramViewportUi,
            AutoHidePopupTextViewModel autoHidePopupTextViewModel,
            IStatusBarViewModel statusBarViewModel,
            GetStartedPanelViewModel getStartedPanelViewModel,
            IAboutPanelViewModel aboutPanelViewModel)
            : base(diagramViewportUi, autoHidePopupTextViewModel)
        {
            _diagramEntity = diagramEntity;
            AboutPanelViewModel = aboutPanelViewModel;
            GetStartedPanelViewModel = getStartedPanelViewModel;
            StatusBarViewModel = statusBarViewModel;
            // The diagram is treated as empty until the first state-change batch says otherwise.
            _isDiagramEmpty = true;

            _diagramEntity.StateChanged += OnDiagramChanged;
            StatusBarViewModel.ClearModelRequested += OnClearModelRequested;
            SolutionItemsDroppedCommand = new SolutionItemsAndPointDelegateCommand(OnSolutionItemsDropped);

            // _isEnabled is still false at this point, so the panel starts hidden until licensing
            // info enables the view.
            UpdateIsGetStartedPanelVisible();
        }

        /// <summary>
        /// Pass-through. Content can be defined in XAML only through this pass-through.
        /// </summary>
        public DelegateCommand LoadDiagramCommand
        {
            get { return GetStartedPanelViewModel.LoadDiagramCommand; }
            set { GetStartedPanelViewModel.LoadDiagramCommand = value; }
        }

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                // The guard skips the change notification and the panel recomputation when the
                // value is unchanged.
                if (_isEnabled == value) return;

                _isEnabled = value;
                OnPropertyChanged(nameof(IsEnabled));

                // Disabling the view hides the Get Started panel even when the diagram is empty.
                UpdateIsGetStartedPanelVisible();
            }
        }

        public string WatermarkText
        {
            get { return _watermarkText; }
            set
            {
                // Equal strings leave the value as it is and raise no notification.
                if (_watermarkText == value) return;

                _watermarkText = value;
                OnPropertyChanged(nameof(WatermarkText));
            }
        }

        public bool AreNodeDescriptionsVisible
        {
            get { return _areNodeDescriptionsVisible; }
            set
            {
                // Setting the same value returns early, so the entity and node payloads are not
                // touched and NodeDescriptionVisibilityChanged is not raised.
                if (value == _areNodeDescriptionsVisible)
                    return;

                _areNodeDescriptionsVisible = value;
                OnPropertyChanged(nameof(AreNodeDescriptionsVisible));
                // The entity and every node payload are updated before the event fires, so
                // handlers already see the new visibility in CurrentState.
                UpdateDiagramNodeDescriptionsVisibility(value);
                NodeDescriptionVisibilityChanged?.Invoke(value);
            }
        }

        /// <summary>
        /// Shows the diagram's own flag (e.g. after a start or a load) without writing it back to the diagram.
        /// </summary>
        public void ShowAreNodeDescriptionsVisibleOfDiagram()
        {
            // A missing flag (null) counts as false. Writing the field directly skips the setter,
            // so nothing is written back to the entity and NodeDescriptionVisibilityChanged is not
            // raised.
            _areNodeDescriptionsVisible = DiagramProperties.GetAreNodeDescriptionsVisible(_diagramEntity.CurrentState) ?? false;
            OnPropertyChanged(nameof(AreNodeDescriptionsVisible));
        }

        public override void Clear()
        {
            base.Clear();
            // The status bar is re-read from the entity after the base class has cleared the view.
            RefreshStatusBar();
        }

        public void RefreshStatusBar()
        {
            StatusBarViewModel.UpdateFromDiagramState(_diagramEntity.CurrentState);
        }

        private void UpdateDiagramNodeDescriptionsVisibility(bool newNodeDescriptionVisibility)
        {
            // The diagram-wide flag is stored first, and then each node payload is brought into
            // line with it.
            _diagramEntity.UpdateAreNodeDescriptionsVisible(newNodeDescriptionVisibility);

            foreach (var node in _diagramEntity.CurrentState.Nodes)
            {
                // Every node payload is treated as a RoslynDiagramNodeDescriptor.
                var diagramNodeDescriptor = node.Payload.CastTo<RoslynDiagramNodeDescriptor>();

                // Nodes that already have the requested visibility are skipped, so only changed
                // nodes get a payload update.
                if (diagramNodeDescriptor.IsDescriptionVisible == newNodeDescriptionVisibility)
                    continue;

                // A new descriptor is built with the flag changed and handed to the entity under
                // the node's id.
                var newDescriptor = diagramNodeDescriptor.WithIsDescriptionVisible(newNodeDescriptionVisibility);
                _diagramEntity.UpdateNodePayload(node.Id, newDescriptor);
            }
        }

        public void UpdateLicensingInfo(LicensingInfo licensingInfo)
        {
            // An unlicensed state disables the view, which also hides the Get Started panel.
            IsEnabled = licensingInfo.IsLicensed;
            WatermarkText = GetWatermarkText(licensingInfo);
            StatusBarViewModel.LeftStatusText = GetStatusText(licensingInfo);
        }

        public Point2D ProjectFromScreenSpaceToWorldSpace(Point2D point)
        {
            // The point is converted to a WPF point, projected through the viewport, and converted
            // back to Point2D.
            return DiagramViewportViewModel.Viewport.ProjectFromScreenSpaceToWorldSpace(point.ToWpf()).FromWpf();
        }

        private static string GetStatusText(LicensingInfo licensingInfo)
        {
            // When licensed, the status text is empty. Otherwise the licensing description is
            // flattened to one line by replacing each newline with a space.
            return !licensingInfo.IsLicensed
                ? licensingInfo.ToDescription().Replace(Environment.NewLine, " ")
                : string.Empty;
        }

        private static string GetWatermarkText(LicensingInfo licensingInfo)
        {
            // The watermark appears only for LicensingState.ValidTrial, and in that case it keeps
            // the description's line breaks.
            return licensingInfo.State == LicensingState.ValidTrial
                ? licensingInfo.ToDescription()
                : string.Empty;
        }

        private void OnDiagramChanged(DiagramEventBatch diagramEventBatch)
        {
            // Only the new state in the batch matters here; the individual events are not
            // inspected.
            _isDiagramEmpty = diagramEventBatch.NewState.IsEmpty;
            UpdateIsGetStartedPanelVisible();
        }

        private void UpdateIsGetStartedPanelVisible()
        {
            // For example, an empty diagram in an unlicensed view leaves the panel hidden.
            GetStartedPanelViewModel.IsVisible = _isDiagramEmpty && _isEnabled;
        }

        private void OnClearModelRequested()
        {
            ClearModelRequested?.Invoke();
        }

        private void OnSolutionItemsDropped(IReadOnlyCollection<SolutionItemSpecification> solutionItems, Point2D point)
        {
            SolutionItemsDropped?.Invoke(solutionItems, point);
        }
    }
}
