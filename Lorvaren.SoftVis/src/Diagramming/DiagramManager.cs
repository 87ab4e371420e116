using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using Lorvaren.SoftVis.Diagramming.AddSymbolsFlow;
using Lorvaren.SoftVis.Modeling.Roslyn;
using Lorvaren.SoftVis.Themes;
using Lorvaren.Util.TaskMonitoring;
using Lorvaren.Util.UI.Wpf;

namespace Lorvaren.SoftVis.Diagramming;

/// <summary>Manages diagrams.</summary>
public sealed class DiagramManager : UiThreadBoundObject
{
    private readonly List<Diagram> _diagrams = new();
    private readonly Dispatcher _uiThreadDispatcher;
    private readonly ModelDiscoveryService _modelDiscoveryService;
    private readonly IRelationshipTypeProvider _relationshipTypeProvider;
    private readonly ITaskMonitor _taskMonitor;
    private readonly IDiagramAddOrchestrator? _diagramAddOrchestrator;
    private FeatureInfo? _featureInfo;

    /// <summary>
    /// Constructor.
    /// </summary>
    public DiagramManager(Dispatcher uiThreadDispatcher,
        ModelDiscoveryService modelDiscoveryService,
        IRelationshipTypeProvider relationshipTypeProvider,
        ITaskMonitor taskMonitor,
        IDiagramAddOrchestrator? diagramAddOrchestrator = null)
        : base(uiThreadDispatcher)
    {
        _uiThreadDispatcher = uiThreadDispatcher;
        _modelDiscoveryService = modelDiscoveryService;
        _relationshipTypeProvider = relationshipTypeProvider;
        _taskMonitor = taskMonitor;
        _diagramAddOrchestrator = diagramAddOrchestrator;
    }

    /// <summary>Gets the diagrams.</summary>
    public IEnumerable<Diagram> Diagrams => _diagrams;

    /// <summary>Gets the default diagram.</summary>
    public Diagram? DefaultDiagram { get; private set; }

    /// <summary>Raised when the default diagram has changed.</summary>
    public event Action<Diagram?, Diagram?>? DefaultDiagramChanged;

    /// <summary>Raised when a diagram is created.</summary>
    public event Action<Diagram>? DiagramCreated;

    /// <summary>Raised when a diagram is removed.</summary>
    public event Action<Diagram>? DiagramRemoved;

    /// <summary>Creates a diagram and returns it.</summary>
    public Diagram CreateDiagram(FeatureInfo? featureInfo = default, Theme theme = default, bool isEnabled = true)
    {
        // _diagrams is a plain List, so it is only touched from the UI thread.
        AssertUiThread();

        // An explicit featureInfo takes precedence. Otherwise the last value given to
        // SetFeatureInfo is used, which is null until that is called.
        var diagram = new Diagram(_uiThreadDispatcher,
            _modelDiscoveryService.ModelStateService,
            _modelDiscoveryService,
            _relationshipTypeProvider,
            _taskMonitor,
            featureInfo ?? _featureInfo,
            theme,
            isEnabled,
            diagramAddOrchestrator: _diagramAddOrchestrator);

        // The diagram is added before DiagramCreated fires, so handlers already see it in
        // Diagrams.
        _diagrams.Add(diagram);
        DiagramCreated?.Invoke(diagram);
        return diagram;
    }

    /// <summary>Sets the default diagram.</summary>
    public void SetDefaultDiagram(Diagram diagram)
    {
        var previousDefault = DefaultDiagram;
        DefaultDiagram = diagram;
        // Handlers receive both the previous and the new default. The event fires even when the
        // same diagram is set again.
        DefaultDiagramChanged?.Invoke(previousDefault, DefaultDiagram);
    }

    /// <summary>
    /// Sets the feature info on all diagram. Affects newly created and already created diagrams too.
    /// </summary>
    public void SetFeatureInfo(FeatureInfo featureInfo)
    {
        // The value is stored first so that diagrams created later also get it, not just the
        // existing ones.
        _featureInfo = featureInfo;

        foreach (var diagram in Diagrams)
            diagram.SetFeatureInfo(featureInfo);
    }

    /// <summary>Removes a diagram.</summary>
    public void RemoveDiagram(Diagram diagram)
    {
        // The event is raised even if the diagram was not in the list.
        _diagrams.Remove(diagram);
        DiagramRemoved?.Invoke(diagram);

        // The removal happens first, so the removed diagram cannot be picked again. The default
        // moves to the first remaining diagram, or to null if none are left.
        if (IsDefaultDiagram(diagram))
            SetDefaultDiagram(_diagrams.FirstOrDefault());
    }

    /// <summary>Returns true if the given diagram is the default diagram.</summary>
    public bool IsDefaultDiagram(Diagram? diagram)
        => ReferenceEquals(DefaultDiagram, diagram);
}
