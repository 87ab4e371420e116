// Stands in for the Cola constraint-layout library (not served), with only the members DiagramColaAdapter calls.
using System;
using System.Collections.Generic;
using System.Linq;
using OneOf;

namespace Cola
{
    /// <summary>
    /// A simple constraint layout. One iteration: every free node steps toward the places its links put it
    /// (ideal lengths, weighted by link weight); separation constraints are projected; with avoidOverlaps, siblings
    /// are pushed apart (OverlapRemoval) and the constraints projected again, a few rounds; fixed nodes are pulled
    /// back to their hold point by their weight; node and group bounds are recomputed. alpha() is the largest
    /// distance a node moved in the last tick; tick() returns true (converged, alpha 0) once that falls below the
    /// convergence threshold or the layout has cooled down. Runs synchronously: no timer, no thread.
    /// </summary>
    public class ColaLayout
    {
        internal const double DefaultFixedWeight = 1000;
        private const double StepSize = 0.5;
        private const double Cooling = 0.95;
        private const double MinHeat = 0.001;
        private const double HotAlpha = 10;
        private const int ConstraintSweeps = 10;
        private const int OverlapRounds = 3;

        private enum Phase { Unconstrained, UserConstraints, AllConstraints }

        private readonly Action _onTick;
        private List<InputNode> _nodes = new List<InputNode>();
        private List<Group> _groups = new List<Group>();
        private List<Link<OneOf<INode, int>>> _links = new List<Link<OneOf<INode, int>>>();
        private List<Constraint> _constraints = new List<Constraint>();
        private bool _avoidOverlaps;
        private double _avoidOverlapGap;
        private double _convergenceThreshold = 0.01;

        // The prepared model: listed nodes first (index = position in nodes()), then link endpoints not listed.
        private List<GraphNode> _all = new List<GraphNode>();
        private (int source, int target, double length, double weight)[] _springs = new (int, int, double, double)[0];
        private double[] _holdX = new double[0], _holdY = new double[0];
        private Group _root;
        private bool _dirty = true;
        private bool _running;
        private double _heat;
        private double _alpha;

        /// <param name="onTick">Called after start and after every tick; may be null.</param>
        public ColaLayout(Action onTick)
        {
            _onTick = onTick;
        }

        public ColaLayout nodes(IEnumerable<InputNode> nodes)
        {
            _nodes = nodes.ToList();
            for (var i = 0; i < _nodes.Count; i++)
                if (_nodes[i] is GraphNode node)
                    node.index = i;
            return Changed();
        }

        public IEnumerable<InputNode> nodes() => _nodes;

        /// <summary>Sets the groups and makes each the parent of its leaves and child groups.</summary>
        public ColaLayout groups(IEnumerable<Group> groups)
        {
            _groups = groups.ToList();
            foreach (var group in _groups)
            {
                foreach (var leaf in group.leaves ?? new List<GraphNode>())
                    leaf.parent = group;
                foreach (var child in group.groups ?? new List<Group>())
                    child.parent = group;
            }
            return Changed();
        }

        /// <summary>The layout's own, mutable list of groups.</summary>
        public ICollection<Group> groups() => _groups;

        public ColaLayout links(IEnumerable<Link<OneOf<INode, int>>> links)
        {
            _links = links.ToList();
            return Changed();
        }

        public IEnumerable<Link<OneOf<INode, int>>> links() => _links;

        public ColaLayout constraints(IEnumerable<Constraint> constraints)
        {
            _constraints = constraints.ToList();
            return Changed();
        }

        public ColaLayout avoidOverlaps(bool avoidOverlaps)
        {
            _avoidOverlaps = avoidOverlaps;
            return this;
        }

        public ColaLayout avoidOverlapGap(double gap)
        {
            _avoidOverlapGap = gap;
            return this;
        }

        public ColaLayout convergenceThreshold(double threshold)
        {
            _convergenceThreshold = threshold;
            return this;
        }

        public double alpha() => _alpha;

        /// <summary>A group holding the top-level nodes (no parent) and top-level groups; it is nobody's parent.</summary>
        public Group GetRootGroup() => _root ??= new Group
        {
            leaves = _nodes.OfType<GraphNode>().Where(i => i.parent == null).ToList(),
            groups = _groups.Where(i => i.parent == null).ToList()
        };

        /// <summary>
        /// Prepares the model from the nodes as they are now and runs the given iterations: links only, then with the
        /// constraints, then with constraints and overlap removal (grid snap iterations count as the latter).
        /// With keepRunning the layout stays hot for tick(). There is no canvas, so centreGraph has nothing to centre on.
        /// </summary>
        public ColaLayout start(int unconstrainedIterations, int userConstraintIterations, int allConstraintIterations,
            int gridSnapIterations, bool keepRunning, bool centerGraph = true)
        {
            Prepare();
            for (var i = 0; i < unconstrainedIterations; i++)
                Step(Phase.Unconstrained, StepSize);
            for (var i = 0; i < userConstraintIterations; i++)
                Step(Phase.UserConstraints, StepSize);
            for (var i = 0; i < allConstraintIterations + gridSnapIterations; i++)
                Step(Phase.AllConstraints, StepSize);
            UpdateBounds();

            _heat = 1;
            _running = keepRunning;
            _alpha = keepRunning ? HotAlpha : 0;
            _onTick?.Invoke();
            return this;
        }

        /// <summary>One iteration. Returns true when the layout has converged (or is stopped).</summary>
        public bool tick()
        {
            if (!_running)
                return true;
            if (_dirty)
                Prepare();

            var moved = Step(Phase.AllConstraints, StepSize * _heat);
            _heat *= Cooling;
            var converged = moved < _convergenceThreshold || _heat < MinHeat;
            _alpha = converged ? 0 : moved;
            _running = !converged;
            _onTick?.Invoke();
            return converged;
        }

        public void resume()
        {
            if (_dirty)
                Prepare();
            _heat = 1;
            _running = true;
            _alpha = HotAlpha;
        }

        public void stop()
        {
            _running = false;
            _alpha = 0;
        }

        private ColaLayout Changed()
        {
            _dirty = true;
            _root = null;
            return this;
        }

        private void Prepare()
        {
            _all = _nodes.Select(i => i as GraphNode ?? throw new InvalidOperationException("Only GraphNode nodes can be laid out.")).ToList();
            var listedCount = _all.Count;
            var indexOf = new Dictionary<GraphNode, int>();
            for (var i = 0; i < _all.Count; i++)
                indexOf[_all[i]] = i;

            int Resolve(OneOf<INode, int> end)
            {
                if (end.IsT1)
                    return end.AsT1 >= 0 && end.AsT1 < listedCount ? end.AsT1 : throw new InvalidOperationException($"Link end {end.AsT1} is not a node index.");
                var node = end.AsT0 as GraphNode ?? throw new InvalidOperationException("Link ends must be GraphNodes.");
                if (!indexOf.TryGetValue(node, out var index))
                {
                    index = _all.Count;
                    indexOf.Add(node, index);
                    _all.Add(node);
                }
                return index;
            }

            _springs = _links
                .Select(i => (Resolve(i.source), Resolve(i.target), i.length, i.weight))
                .ToArray();

            foreach (var c in _constraints)
                if (c.Left < 0 || c.Left >= listedCount || c.Right < 0 || c.Right >= listedCount)
                    throw new InvalidOperationException($"Constraint between {c.Left} and {c.Right} refers to a node not in nodes().");

            _holdX = Enumerable.Repeat(double.NaN, _all.Count).ToArray();
            _holdY = Enumerable.Repeat(double.NaN, _all.Count).ToArray();
            foreach (var node in _all)
                node.RecalculateBounds();
            _root = null;
            GetRootGroup().computeGroupBounds();
            _dirty = false;
        }

        private static double Mass(GraphNode node) =>
            node.isfixed ? Math.Max(1, node.fixedWeight ?? DefaultFixedWeight) : 1;

        /// <summary>One iteration; returns the largest distance a node moved.</summary>
        private double Step(Phase phase, double step)
        {
            var count = _all.Count;
            var startX = _all.Select(i => i.x).ToArray();
            var startY = _all.Select(i => i.y).ToArray();

            // Each link tells both its ends where the link's ideal length would put them; a free node steps toward
            // those places, each by its link's weight over one weight common to all nodes, so the two ends of a link
            // are pulled equally and oppositely and the links never move the diagram as a whole.
            var sumX = new double[count];
            var sumY = new double[count];
            var sumW = new double[count];
            foreach (var (a, b, length, weight) in _springs)
            {
                if (a == b || !(weight > 0) || double.IsNaN(length))
                    continue;
                var dx = startX[a] - startX[b];
                var dy = startY[a] - startY[b];
                var distance = Math.Sqrt(dx * dx + dy * dy);
                if (distance < 1e-6)
                {
                    dx = 1e-3 * (a - b);
                    dy = 1e-3;
                    distance = Math.Sqrt(dx * dx + dy * dy);
                }
                var ux = dx / distance * length;
                var uy = dy / distance * length;
                sumX[a] += weight * (startX[b] + ux);
                sumY[a] += weight * (startY[b] + uy);
                sumW[a] += weight;
                sumX[b] += weight * (startX[a] - ux);
                sumY[b] += weight * (startY[a] - uy);
                sumW[b] += weight;
            }
            var commonWeight = sumW.DefaultIfEmpty().Max();
            for (var i = 0; i < count; i++)
            {
                if (_all[i].isfixed || sumW[i] == 0)
                    continue;
                _all[i].x += step * (sumX[i] - sumW[i] * _all[i].x) / commonWeight;
                _all[i].y += step * (sumY[i] - sumW[i] * _all[i].y) / commonWeight;
            }

            if (phase >= Phase.UserConstraints)
                ProjectConstraints();

            if (phase == Phase.AllConstraints && _avoidOverlaps)
            {
                // Projecting the constraints can push siblings back into each other, so the two take turns a few rounds.
                for (var round = 0; round < OverlapRounds; round++)
                {
                    UpdateBounds();
                    OverlapRemoval.Run(GetRootGroup(), _avoidOverlapGap, Mass);
                    ProjectConstraints();
                }
            }

            // Fixed nodes go back to (px, py), or to where they stood when first held.
            for (var i = 0; i < count; i++)
            {
                var node = _all[i];
                if (!node.isfixed)
                    continue;
                if (double.IsNaN(_holdX[i])) _holdX[i] = startX[i];
                if (double.IsNaN(_holdY[i])) _holdY[i] = startY[i];
                var mass = Mass(node);
                var pull = mass / (mass + 1);
                node.x += ((double.IsNaN(node.px) ? _holdX[i] : node.px) - node.x) * pull;
                node.y += ((double.IsNaN(node.py) ? _holdY[i] : node.py) - node.y) * pull;
            }

            UpdateBounds();

            var moved = 0.0;
            for (var i = 0; i < count; i++)
                moved = Math.Max(moved, Math.Sqrt(Math.Pow(_all[i].x - startX[i], 2) + Math.Pow(_all[i].y - startY[i], 2)));
            return moved;
        }

        /// <summary>Moves the two nodes of each violated constraint apart (or together), the heavier one less.</summary>
        private void ProjectConstraints()
        {
            for (var sweep = 0; sweep < ConstraintSweeps; sweep++)
            {
                foreach (var c in _constraints)
                {
                    GraphNode left = _all[c.Left], right = _all[c.Right];
                    var separation = c.IsX ? right.x - left.x : right.y - left.y;
                    var violation = c.Gap - separation;
                    if (!c.Equality && violation <= 0)
                        continue;

                    double leftMass = Mass(left), rightMass = Mass(right);
                    var leftShift = -violation * rightMass / (leftMass + rightMass);
                    var rightShift = violation * leftMass / (leftMass + rightMass);
                    if (c.IsX)
                    {
                        left.x += leftShift;
                        right.x += rightShift;
                    }
                    else
                    {
                        left.y += leftShift;
                        right.y += rightShift;
                    }
                }
            }
        }

        private void UpdateBounds()
        {
            foreach (var node in _all)
                node.RecalculateBounds();
            VPSC.computeGroupBounds(GetRootGroup());
        }
    }
}
