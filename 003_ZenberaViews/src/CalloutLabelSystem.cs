/*
 * Places callout labels next to points so that each label, joined to its point by a wedge-shaped
 * tail, keeps clear of other points, line segments and labels already placed. Each labelled point
 * casts 180 rays from its position and keeps, per ray, a sorted list of free distance intervals
 * where the label center may sit. Every obstacle becomes a blocked interval on the rays it can
 * reach and is cut out of those lists. A weighted free-space total drives a greedy loop: the point
 * with the least room is labelled first, at the candidate that leaves the other points the most
 * room, and that label then becomes an obstacle for the rest. A paged variant labels points in
 * input order with a cap per page. LabelledPoint objects are pooled across calls, and the query
 * methods read the state left by the most recent computation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Zenbera.Views
{
    /// <summary>
    /// An instance owns the ray tables and the pooled per-point state, so each computation
    /// overwrites what GetPointFreeSegments and GetClosestFreePoint later read.
    /// </summary>
    public class CalloutLabelSystem
    {
        /// <summary>
        /// Rays are spaced 360/180 = 2 degrees apart, and ray k points at angle k·2π/180 from the
        /// positive x axis.
        /// </summary>
        public const int RaysPerPoint = 180;

        public const double TwoPI = 2.0 * Math.PI;

        /// <summary>
        /// Turns an angle in radians into a fractional ray index: 180 / 2π ≈ 28.65, so 0.1 rad maps
        /// to about index 2.86.
        /// </summary>
        public const double InverseAngleBetweenRays = RaysPerPoint / TwoPI;

        /// <summary>
        /// Decay rate of the weight e^(−βt) used by measureFreeSpace. At 0.001, a stretch of ray
        /// 1000 units out counts about 1/e (0.37) as much as the same length at the point.
        /// </summary>
        public const double FreeSpaceMetricβ = 0.001;

        /// <summary>
        /// When the nearest placement that needs no line crossing starts farther out than this on
        /// every ray, both placement loops switch to the interval lists in which the tail may cross
        /// lines.
        /// </summary>
        public const double MaxTailLengthBeforeAllowingCrossover = 500.0;

        /// <summary>
        /// Slack used in two places. Rays whose first free start lies within this of the smallest
        /// start all become candidates. In the tail test it is also added to the squared radius
        /// before a ray is judged to pass straight through a point.
        /// </summary>
        public const double RayCandidateThreshold = 0.01;

        /// <summary>
        /// Gap added around this label's box when it is tested against another placed label.
        /// </summary>
        public const double LabelLabelBuffer = 2.0;

        /// <summary>
        /// Extra gap between a label and an obstacle line, added on top of half the line thickness.
        /// </summary>
        public const double LabelLineBuffer = 1.0;

        /// <summary>
        /// Gap between a label and a point obstacle or a line endpoint.
        /// </summary>
        public const double LabelPointBuffer = 2.0;

        /// <summary>
        /// Gap between a label and its own point. Growing the box by this much pushes the first
        /// free position on every ray well away from the anchor.
        /// </summary>
        public const double LabelSelfPointBuffer = 44.0;

        /// <summary>
        /// Most labels ComputeLabelPositionsPaged places on one page; the rest of the queue moves
        /// on to later pages.
        /// </summary>
        public const int MaxPlacementsPerPage = 24;

        /// <summary>
        /// Id is reported back with each computed center. LabelSize is the full width and height of
        /// a label box centered on that computed position.
        /// </summary>
        public struct PointToLabel
        {
            public int Id;

            public Point Position;

            public Size LabelSize;

            public PointToLabel(int id, Point position, Size labelSize)
            {
                this.Id = id;
                this.Position = position;
                this.LabelSize = labelSize;
            }
        }

        /// <summary>
        /// Every labelled point walks LinesToAvoid and PointsToAvoid once (once per page in the
        /// paged method), so their sizes multiply the avoidance cost.
        /// </summary>
        public struct Inputs
        {
            public IReadOnlyCollection<PointToLabel> PointsToLabel;

            /// <summary>
            /// Segments given by their endpoints. The label and tail must stay off the segment
            /// body, and each endpoint is also avoided as a point of pointRadius.
            /// </summary>
            public IReadOnlyCollection<(Point P1, Point P2)> LinesToAvoid;

            public IReadOnlyCollection<Point> PointsToAvoid;

            public Inputs(IReadOnlyCollection<PointToLabel> pointsToLabel,
                          IReadOnlyCollection<(Point, Point)> linesToAvoid,
                          IReadOnlyCollection<Point> pointsToAvoid)
            {
                this.PointsToLabel = pointsToLabel;
                this.LinesToAvoid = linesToAvoid;
                this.PointsToAvoid = pointsToAvoid;
            }
        }

        /// <summary>
        /// Positions holds one list per page. ComputeLabelPositions always returns exactly one
        /// page. The paged method returns one list per pass, which is empty if every point on that
        /// pass had no candidates. A point that never gets a candidate is left out of the result.
        /// </summary>
        public class ComputedPositions
        {
            public List<List<(int PointId, Point Center)>> Positions;

            /// <summary>
            /// Stopwatch timings of the phases of ComputeLabelPositions; the paged method leaves
            /// all four at zero.
            /// </summary>
            public TimeSpan InitPhaseTime;

            public TimeSpan AvoidancePhaseTime;

            public TimeSpan PlacementPhaseTime;

            public TimeSpan OverallTime;

            /// <summary>
            /// Total count of candidate placements generated over all points, and in the paged
            /// method over all pages, retries included.
            /// </summary>
            public int NumCandidates;

            public ComputedPositions(List<List<(int PointId, Point Center)>> positions, TimeSpan initPhase,
                TimeSpan avoidancePhase, TimeSpan placementPhase, TimeSpan overall, int numCandidates)
            {
                this.Positions = positions;
                this.InitPhaseTime = initPhase;
                this.AvoidancePhaseTime = avoidancePhase;
                this.PlacementPhaseTime = placementPhase;
                this.OverallTime = overall;
                this.NumCandidates = numCandidates;
            }
        }

        /// <summary>
        /// Size used for every point: a square of this half-width in box tests, and a circle of
        /// this radius in tail tests.
        /// </summary>
        private readonly double pointRadius;

        /// <summary>
        /// Full stroke width of obstacle lines. Half of it is added around the label box, and the
        /// tail may cross a line within half of it of the point.
        /// </summary>
        private readonly double lineThickness;

        /// <summary>
        /// Half the tail's width where it meets the label center. The tail narrows linearly to zero
        /// width at its anchor point.
        /// </summary>
        private readonly double tailHalfThickness;

        /// <summary>
        /// Unit direction of each ray, shared by all LabelledPoint objects so the trigonometry is
        /// done once per system.
        /// </summary>
        private readonly Vector[] rayDirections;

        /// <summary>
        /// Each direction turned a quarter turn (x, y) → (−y, x). It offsets the tail base corners
        /// and measures side distance from a ray.
        /// </summary>
        private readonly Vector[] rayNormals;

        /// <summary>
        /// Active pool: entry i serves the i-th input point of the current computation. Its length
        /// is matched to the input count at the start of each computation.
        /// </summary>
        private readonly List<LabelledPoint> labelledPoints;

        /// <summary>
        /// Spare LabelledPoint objects, each holding its 180-ray arrays, kept so they can be reused
        /// instead of reallocated when the point count grows again.
        /// </summary>
        private readonly Stack<LabelledPoint> unusedLabelledPoints;

        /// <summary>
        /// Diagnostic totals summed over the active pool. Init zeroes each point's counters, so the
        /// totals cover only the work done since each point was last initialised.
        /// </summary>
        public int NumCallsToAvoidCollisionWithPoint =>
            this.labelledPoints.Sum(lp => lp.NumCallsToAvoidCollisionWithPoint);

        public int NumCallsToAvoidCollisionWithLine =>
            this.labelledPoints.Sum(lp => lp.NumCallsToAvoidCollisionWithLine);

        public int NumCallsToAvoidCollisionWithLabel =>
            this.labelledPoints.Sum(lp => lp.NumCallsToAvoidCollisionWithLabel);

        public int NumCallsToPreviewFreeSpaceAfterAvoidingCollisionWithLabel =>
            this.labelledPoints.Sum(lp => lp.NumCallsToPreviewFreeSpaceAfterAvoidingCollisionWithLabel);

        public int NumRaysForAvoidCollisionWithPoint =>
            this.labelledPoints.Sum(lp => lp.NumRaysForAvoidCollisionWithPoint);

        public int NumRaysForAvoidCollisionWithLine =>
            this.labelledPoints.Sum(lp => lp.NumRaysForAvoidCollisionWithLine);

        public int NumRaysForAvoidCollisionWithLabel =>
            this.labelledPoints.Sum(lp => lp.NumRaysForAvoidCollisionWithLabel);

        public int NumRaysForPreviewFreeSpaceAfterAvoidingCollisionWithLabel =>
            this.labelledPoints.Sum(lp => lp.NumRaysForPreviewFreeSpaceAfterAvoidingCollisionWithLabel);

        /// <summary>
        /// Precomputes the ray tables. For rayIdx 45 the angle is 90 degrees, giving a direction of
        /// about (0, 1) and a normal of about (−1, 0).
        /// </summary>
        public CalloutLabelSystem(double pointRadius, double lineThickness, double tailHalfThickness)
        {
            this.pointRadius = pointRadius;
            this.lineThickness = lineThickness;
            this.tailHalfThickness = tailHalfThickness;
            var directions = new Vector[RaysPerPoint];
            var normals = new Vector[RaysPerPoint];
            double angleBetweenRays = TwoPI / RaysPerPoint;
            for (int rayIdx = 0; rayIdx < RaysPerPoint; rayIdx++)
            {
                double angle = rayIdx * angleBetweenRays;
                var direction = new Vector(Math.Cos(angle), Math.Sin(angle));
                var normal = new Vector(-direction.Y, direction.X);
                directions[rayIdx] = direction;
                normals[rayIdx] = normal;
            }
            this.rayDirections = directions;
            this.rayNormals = normals;
            this.labelledPoints = new List<LabelledPoint>();
            this.unusedLabelledPoints = new Stack<LabelledPoint>();
        }

        /// <summary>
        /// Runs three timed phases on the pooled points: reset, avoidance of fixed obstacles, then
        /// greedy placement. Input order only decides which pooled object serves which point; the
        /// placement order comes from free space.
        /// </summary>
        public ComputedPositions ComputeLabelPositions(Inputs inputs)
        {
            // sw times the whole call, and subsw is restarted for each phase.
            var sw = System.Diagnostics.Stopwatch.StartNew();
            var subsw = new System.Diagnostics.Stopwatch();
            subsw.Restart();
            int numPointsToLabel = inputs.PointsToLabel.Count;
            // Matches the active pool to the input count, popping spares before allocating.
            // Surplus entries are pushed onto the spare stack so their arrays survive.
            if (this.labelledPoints.Count < numPointsToLabel)
            {
                int numPointsToAdd = numPointsToLabel - this.labelledPoints.Count;
                for (int i = 0; i < numPointsToAdd; i++)
                {
                    this.labelledPoints.Add(this.unusedLabelledPoints.Count > 0
                        ? this.unusedLabelledPoints.Pop() : new LabelledPoint(this));
                }
            }
            else if (this.labelledPoints.Count > numPointsToLabel)
            {
                foreach (var lp in this.labelledPoints.Skip(numPointsToLabel))
                {
                    this.unusedLabelledPoints.Push(lp);
                }
                // The surplus entries were pushed onto the stack just above, so removing them here
                // does not lose them.
                this.labelledPoints.RemoveRange(numPointsToLabel, this.labelledPoints.Count - numPointsToLabel);
            }

            int idx = 0;
            foreach (var p in inputs.PointsToLabel)
            {
                // Init must run before any avoid call. It resets every ray to [0, ∞), resets both
                // free-space totals and recenters the label box on the new position.
                this.labelledPoints[idx++].Init(p.Id, p.Position, p.LabelSize);
            }
            subsw.Stop();
            var initPhaseTime = subsw.Elapsed;

            subsw.Restart();
            // Costs points × (lines + points) avoid calls. Each call touches only the rays inside
            // the obstacle's angular window, unless the obstacle is too close for the window test.
            foreach (var lp in this.labelledPoints)
            {
                // Each point first avoids itself. This uses the large self buffer and, because the
                // distance is zero, runs on all 180 rays.
                lp.AvoidCollisionWithPoint(lp.Position);
                foreach (var (p1, p2) in inputs.LinesToAvoid)
                {
                    // note we can't skip this if the point is an endpoint on the line, because the tail line can
                    // intersect the line and this case isn't handled by the line avoidance code.
                    lp.AvoidCollisionWithLine(p1, p2);
                }
                foreach (var p in inputs.PointsToAvoid)
                {
                    lp.AvoidCollisionWithPoint(p);
                }
            }
            subsw.Stop();
            var avoidancePhaseTime = subsw.Elapsed;

            var result = new List<(int PointId, Point Center)>();
            // Points still waiting for a label. Only these receive each chosen label as a new
            // obstacle.
            var remainingLabelledPoints = new HashSet<LabelledPoint>(this.labelledPoints);
            var candidates = new List<PlacedLabel>();
            subsw.Restart();
            int numTotalCandidates = 0;
            while (remainingLabelledPoints.Count > 0)
            {
                // Picks the point with the least free space, the most hemmed-in one. When values
                // are equal, the later element in the set's enumeration wins.
                var lp = remainingLabelledPoints.Aggregate(
                    (p1, p2) => p1.FreeSpace < p2.FreeSpace ? p1 : p2);
                // Removed before scoring, so the point neither scores its own candidates nor
                // blocks its own label.
                remainingLabelledPoints.Remove(lp);
                // The switch is made per point from its no-crossover lists, so one point may use
                // the crossover lists while another does not.
                bool allowTailLineCrossover = lp.ClosestFreeIntervalStart > MaxTailLengthBeforeAllowingCrossover;
                candidates.Clear();
                lp.GetCandidatePlacements(allowTailLineCrossover, candidates);
                numTotalCandidates += candidates.Count;
                // A point with no candidates is dropped without a label and does not appear in the
                // result.
                if (candidates.Count > 0)
                {
                    // Maximin choice: each candidate scores the smallest free space that any
                    // remaining point would keep after it, and the highest score wins. With no
                    // remaining points, every score stays +∞, so the first candidate is kept.
                    double maximalWorstCase = double.NegativeInfinity;
                    PlacedLabel bestCandidate = null;
                    foreach (var candidate in candidates)
                    {
                        double worstCase = double.PositiveInfinity;
                        foreach (var otherlp in remainingLabelledPoints)
                        {
                            double worstCaseWithThisOtherPoint =
                                otherlp.PreviewFreeSpaceAfterAvoidingCollisionWithLabel(candidate);
                            worstCase = Math.Min(worstCase, worstCaseWithThisOtherPoint);
                            if (worstCase < maximalWorstCase)
                            {
                                // This candidate is already worse than a prior candidate, so the remaining points
                                // need not be checked.
                                break;
                            }
                        }
                        // The strict comparison keeps the earlier candidate on ties. Candidates
                        // are produced in ray order, so the lowest ray index wins.
                        if (worstCase > maximalWorstCase)
                        {
                            maximalWorstCase = worstCase;
                            bestCandidate = candidate;
                        }
                    }
                    result.Add((lp.PointId, bestCandidate.Center));
                    // Blocks the chosen label for the points still waiting. This lowers their free
                    // space and so changes which point is picked next.
                    foreach (var lp2 in remainingLabelledPoints)
                    {
                        lp2.AvoidCollisionWithLabel(bestCandidate);
                    }
                }
            }

            // Sanity check that no id is placed twice. Each point leaves the set before it is
            // placed, so a repeat can only come from duplicate ids in the input, and it triggers
            // Debugger.Break.
            var counts = result.Select(t => t.PointId).Distinct().Count();
            if (counts != result.Count)
            {
                System.Diagnostics.Debugger.Break();
            }

            subsw.Stop();
            var placementPhaseTime = subsw.Elapsed;
            sw.Stop();
            var overallTime = sw.Elapsed;
            return new ComputedPositions(
                new List<List<(int PointId, Point Center)>>() { result }, initPhaseTime, avoidancePhaseTime,
                placementPhaseTime, overallTime, numTotalCandidates);
        }

        /// <summary>
        /// Labels points in input order, one page at a time. Each page re-initialises the pool for
        /// the points still queued and repeats the avoidance pass, with the positions of points
        /// labelled on earlier pages added as obstacles. It then places labels until the page cap
        /// is reached or a point has no candidates. Labels from earlier pages are not obstacles on
        /// later pages.
        /// </summary>
        public ComputedPositions ComputeLabelPositionsPaged(Inputs inputs)
        {
            int numPointsToLabel = inputs.PointsToLabel.Count;
            // The pool is sized to the full input once, so every later page can use a prefix of
            // it.
            if (this.labelledPoints.Count < numPointsToLabel)
            {
                int numPointsToAdd = numPointsToLabel - this.labelledPoints.Count;
                for (int i = 0; i < numPointsToAdd; i++)
                {
                    this.labelledPoints.Add(this.unusedLabelledPoints.Count > 0
                        ? this.unusedLabelledPoints.Pop() : new LabelledPoint(this));
                }
            }
            else if (this.labelledPoints.Count > numPointsToLabel)
            {
                foreach (var lp in this.labelledPoints.Skip(numPointsToLabel))
                {
                    this.unusedLabelledPoints.Push(lp);
                }

                this.labelledPoints.RemoveRange(numPointsToLabel, this.labelledPoints.Count - numPointsToLabel);
            }

            // The queue front always matches the next LabelledPoint on the page. Every point
            // visited is dequeued, and the loop stops at the first point that is left in place.
            var remainingPointsToLabel = new Queue<PointToLabel>(inputs.PointsToLabel);
            // Positions of points already labelled. They are added after each placement but read
            // only in the next page's avoidance pass.
            var additionalPointsToAvoid = new List<Point>();
            var result = new List<List<(int PointId, Point Center)>>();
            int numTotalCandidates = 0;
            // Each pass either places at least one label or drops the first point it visits, so
            // the queue shrinks every time and the loop ends.
            while (remainingPointsToLabel.Count > 0)
            {
                // Takes as many pooled objects as points remain, and Init below binds them to the
                // queued points in queue order.
                var labelledPointsForPage = this.labelledPoints.Take(remainingPointsToLabel.Count).ToList();
                int idx = 0;
                foreach (var p in remainingPointsToLabel)
                {
                    labelledPointsForPage[idx++].Init(p.Id, p.Position, p.LabelSize);
                }

                // Unlike ComputeLabelPositions, avoidance is redone for every page, because Init
                // above has reset all intervals.
                foreach (var lp in labelledPointsForPage)
                {
                    lp.AvoidCollisionWithPoint(lp.Position);
                    foreach (var (p1, p2) in inputs.LinesToAvoid)
                    {
                        // note we can't skip this if the point is an endpoint on the line, because the tail line can
                        // intersect the line and this case isn't handled by the line avoidance code.
                        lp.AvoidCollisionWithLine(p1, p2);
                    }
                    foreach (var p in inputs.PointsToAvoid)
                    {
                        lp.AvoidCollisionWithPoint(p);
                    }
                    foreach (var p in additionalPointsToAvoid)
                    {
                        lp.AvoidCollisionWithPoint(p);
                    }
                }

                var placedLabelsForPage = new List<(int PointId, Point Center)>();
                var candidates = new List<PlacedLabel>();
                // Index of lp within labelledPointsForPage. Skip(lpIdx + 1) below limits scoring
                // and blocking to points later in page order.
                int lpIdx = -1;
                foreach (var lp in labelledPointsForPage)
                {
                    lpIdx++;
                    // Stops the page at the cap. The unvisited points stay queued for the next
                    // page.
                    if (placedLabelsForPage.Count >= MaxPlacementsPerPage)
                    {
                        break;
                    }

                    // Same per-point switch to the crossover lists as in the unpaged method.
                    bool allowTailLineCrossover = lp.ClosestFreeIntervalStart > MaxTailLengthBeforeAllowingCrossover;
                    candidates.Clear();
                    lp.GetCandidatePlacements(allowTailLineCrossover, candidates);
                    numTotalCandidates += candidates.Count;
                    // The page ends at the first point with no candidates. That point stays at the
                    // front of the queue and is retried on the next page with fresh free space. If
                    // nothing has been placed on the page yet, a retry cannot help, so it is left
                    // unlabelled.
                    if (candidates.Count == 0)
                    {
                        if (placedLabelsForPage.Count == 0)
                        {
                            remainingPointsToLabel.Dequeue();
                            continue;
                        }
                        break;
                    }

                    // Same maximin scoring as ComputeLabelPositions, but only against points later
                    // on this page, and the order is fixed by the queue rather than by free space.
                    double maximalWorstCase = double.NegativeInfinity;
                    PlacedLabel bestCandidate = null;
                    foreach (var candidate in candidates)
                    {
                        double worstCase = double.PositiveInfinity;
                        foreach (var otherlp in labelledPointsForPage.Skip(lpIdx + 1))
                        {
                            double worstCaseWithThisOtherPoint =
                                otherlp.PreviewFreeSpaceAfterAvoidingCollisionWithLabel(candidate);
                            worstCase = Math.Min(worstCase, worstCaseWithThisOtherPoint);
                            if (worstCase < maximalWorstCase)
                            {
                                // Early termination: We have already exceeded the max amount from prior candidates, so
                                // any remaining calculations across the remaining points will produce a worse result.
                                break;
                            }
                        }

                        if (worstCase > maximalWorstCase)
                        {
                            maximalWorstCase = worstCase;
                            bestCandidate = candidate;
                        }
                    }

                    placedLabelsForPage.Add((lp.PointId, bestCandidate.Center));
                    // Only points later on this page see the new label. Earlier points on the page
                    // are already placed.
                    foreach (var lp2 in labelledPointsForPage.Skip(lpIdx + 1))
                    {
                        lp2.AvoidCollisionWithLabel(bestCandidate);
                    }

                    // Dequeues the placed point, which keeps the queue front aligned with the next
                    // lp. Its position becomes an obstacle for all later pages.
                    remainingPointsToLabel.Dequeue();
                    additionalPointsToAvoid.Add(lp.Position);
                }

                // Same duplicate-id check as the unpaged method, applied per page.
                var counts = placedLabelsForPage.Select(t => t.PointId).Distinct().Count();
                if (counts != placedLabelsForPage.Count)
                {
                    System.Diagnostics.Debugger.Break();
                }

                // A page is added even when it is empty, which happens when every point visited on
                // that pass had no candidates and was dropped.
                result.Add(placedLabelsForPage);
            }

            // No phases are timed here, so every timing is zero.
            return new ComputedPositions(result, TimeSpan.Zero, TimeSpan.Zero, TimeSpan.Zero, TimeSpan.Zero,
                numTotalCandidates);
        }

        // We want to output for each point the free segments that are allowable given no crossovers.
        public void GetPointFreeSegments(int pointId, bool allowTailLineCrossover,
            List<(Point P1, Point P2)> output)
        {
            // Single throws unless exactly one active pooled point carries this id. The segments
            // reflect the state left by the most recent computation.
            var point = this.labelledPoints.Single(lp => lp.PointId == pointId);
            point.GetFreeSegments(allowTailLineCrossover, output);
        }

        /// <summary>
        /// Returns null when the named point has no free interval on any ray in the chosen lists.
        /// </summary>
        public Point? GetClosestFreePoint(int pointId, Point p, bool allowTailLineCrossover)
        {
            var point = this.labelledPoints.Single(lp => lp.PointId == pointId);
            return point.GetClosestFreePoint(p, allowTailLineCrossover);
        }

        /// <summary>
        /// Range of distances [A, B) along a ray. It is empty when B ≤ A, and (0, 0) is the empty
        /// value that Remove returns. B is +∞ for a ray that is free out to infinity.
        /// </summary>
        private readonly struct HalfOpenInterval
        {
            public readonly double A;

            public readonly double B;

            public HalfOpenInterval(double a, double b)
            {
                this.A = a;
                this.B = b;
            }

            public bool IsEmpty => B <= A;

            public bool Contains(HalfOpenInterval other)
            {
                // Inclusive at both ends, so an interval contains itself.
                return A <= other.A && B >= other.B;
            }

            public bool Contains(double d)
            {
                // Both ends count, so A and B themselves are contained despite the half-open
                // reading.
                return A <= d && B >= d;
            }

            public HalfOpenInterval IntersectWith(HalfOpenInterval other)
            {
                // Gives an empty interval (B ≤ A) when the two are disjoint, and callers test
                // IsEmpty.
                return new HalfOpenInterval(Math.Max(A, other.A), Math.Min(B, other.B));
            }

            /// <summary>
            /// Returns what is left of this interval after cutting out other. When a piece survives
            /// on only one side, it is returned in Left even if it lies to the right. Cutting [5,
            /// 30) from [10, 50) gives Left = [30, 50) and an empty Right, while cutting [20, 30)
            /// gives [10, 20) and [30, 50). blockInterval relies on this one-sided rule.
            /// </summary>
            public (HalfOpenInterval Left, HalfOpenInterval Right) Remove(HalfOpenInterval other)
            {
                var intersection = IntersectWith(other);
                if (intersection.IsEmpty)
                {
                    // Nothing overlaps, so the whole interval survives in Left.
                    return (Left: this, Right: new HalfOpenInterval(0.0, 0.0));
                }
                else if (intersection.A > A)
                {
                    if (intersection.B < B)
                    {
                        return (new HalfOpenInterval(A, intersection.A), new HalfOpenInterval(intersection.B, B));
                    }
                    else
                    {
                        return (new HalfOpenInterval(A, intersection.A), new HalfOpenInterval(0.0, 0.0));
                    }
                }
                else
                {
                    if (intersection.B < B)
                    {
                        return (new HalfOpenInterval(intersection.B, B), new HalfOpenInterval(0.0, 0.0));
                    }
                    else
                    {
                        return (new HalfOpenInterval(0.0, 0.0), new HalfOpenInterval(0.0, 0.0));
                    }
                }
            }
        }

        // Gets the interval of travel along the given direction during which the moving box intersects the target
        // box.
        private HalfOpenInterval getCollisionIntervalOfBoxWithBox(in AABB box, Vector boxDirection, in AABB targetBox)
        {
            // Slab method: on each axis, find the travel range during which the moving box
            // overlaps the target, then intersect the two ranges. Dividing by a negative component
            // swaps the ends, which Min and Max undo. Example: a box with x in [0, 2] moving along
            // (1, 0) toward a target with x in [5, 7] and matching y gives [3, 7). Edges that only
            // touch do not count as overlap.
            double xmin;
            double xmax;
            if (boxDirection.X == 0.0)
            {
                // box doesn't move along x axis, so either never intersects or always intersects along the x axis.
                xmin = box.MinX < targetBox.MaxX && targetBox.MinX < box.MaxX
                    ? double.NegativeInfinity : double.PositiveInfinity;
                xmax = double.PositiveInfinity;
            }
            else
            {
                double t1x = (targetBox.MinX - box.MaxX) / boxDirection.X;
                double t2x = (targetBox.MaxX - box.MinX) / boxDirection.X;
                xmin = Math.Min(t1x, t2x);
                xmax = Math.Max(t1x, t2x);
            }

            double ymin;
            double ymax;
            if (boxDirection.Y == 0.0)
            {
                // box doesn't move along y axis, so either never intersects or always intersects along the y axis.
                ymin = box.MinY < targetBox.MaxY && targetBox.MinY < box.MaxY
                    ? double.NegativeInfinity : double.PositiveInfinity;
                ymax = double.PositiveInfinity;
            }
            else
            {
                double t1y = (targetBox.MinY - box.MaxY) / boxDirection.Y;
                double t2y = (targetBox.MaxY - box.MinY) / boxDirection.Y;
                ymin = Math.Min(t1y, t2y);
                ymax = Math.Max(t1y, t2y);
            }

            return new HalfOpenInterval(Math.Max(xmin, ymin), Math.Min(xmax, ymax));
        }

        // Returns the collision finish time of the tail on the point. The tail is placed flush up against the point.
        private double? getCollisionFinishTimeOfTailWithPoint(
            Point tailAnchor, Vector tailDirection, Point targetPoint, double targetPointRadius)
        {
            double distanceAlongTailDir = Vector.Multiply(targetPoint - tailAnchor, tailDirection);
            var pointProjected = tailAnchor + distanceAlongTailDir * tailDirection;
            var distanceSquared = (targetPoint - pointProjected).LengthSquared;
            var sumOfRadiusesSquared = (targetPointRadius + this.tailHalfThickness)
                * (targetPointRadius + this.tailHalfThickness);
            // No collision when the point lies behind the anchor or within one unit of it along
            // the ray, or when the circle's edge is farther from the ray than the tail's widest
            // half-width.
            if (distanceAlongTailDir < 1.0 || distanceSquared >= sumOfRadiusesSquared)
            {
                return null;
            }
            else if (distanceSquared < targetPointRadius * targetPointRadius + RayCandidateThreshold)
            {
                // The tail is unavoidably in collision with the point.
                return double.PositiveInfinity;
            }
            else
            {
                // With the label at distance L, the wedge's half-width at distance d along the ray
                // is tailHalfThickness·d/L. It reaches a circle whose edge lies g off the ray when
                // L < tailHalfThickness·d/g, and that bound is returned. Example: half-thickness
                // 4, d = 100, side distance 6 and radius 2 give g = 4 and a finish of 100.
                double destDist = (pointProjected - tailAnchor).Length;
                double tailMaxDist = Math.Sqrt(distanceSquared) - targetPointRadius;
                return destDist / tailMaxDist * this.tailHalfThickness;
            }
        }

        // Returns the travel along the direction at which the point crosses the line segment, or null if the
        // direction is parallel with the segment or the crossing lies outside the segment.
        private double? getCollisionTimeOfPointWithLineSegment(
            Point point, Vector pointDirection, Point targetSegmentP1, Point targetSegmentP2)
        {
            // Standard two-line intersection, with the moving line through point and point +
            // direction. Ray directions are unit vectors, so t is the distance along the ray and
            // is negative for a crossing behind it. u is the position along the segment, and the
            // open test excludes crossings exactly at an endpoint.
            double x1 = point.X;
            double y1 = point.Y;
            double x2 = (point + pointDirection).X;
            double y2 = (point + pointDirection).Y;
            double x3 = targetSegmentP1.X;
            double y3 = targetSegmentP1.Y;
            double x4 = targetSegmentP2.X;
            double y4 = targetSegmentP2.Y;

            double denominator = (x1 - x2) * (y3 - y4) - (y1 - y2) * (x3 - x4);
            // Parallel or collinear lines, including a segment whose two ends coincide.
            if (denominator == 0.0)
            {
                return null;
            }

            double t = ((x1 - x3) * (y3 - y4) - (y1 - y3) * (x3 - x4)) / denominator;
            double u = -((x1 - x2) * (y1 - y3) - (y1 - y2) * (x1 - x3)) / denominator;
            if (!(0.0 < u && u < 1.0))
            {
                return null;
            }
            else
            {
                return t;
            }
        }

        /// <summary>
        /// Projects p onto the segment and clamps the parameter to [0, 1], so points beyond either
        /// end snap to that endpoint.
        /// </summary>
        private Point getClosestPointOnLineSegment(Point s1, Point s2, Point p)
        {
            var segment = s2 - s1;
            double t = Vector.Multiply(segment, p - s1) / Vector.Multiply(segment, segment);
            if (t <= 0.0)
            {
                return s1;
            }
            if (t >= 1.0)
            {
                return s2;
            }
            return s1 + t * segment;
        }

        /// <summary>
        /// Per-point working state: two sets of sorted free-interval lists per ray, plus a weighted
        /// free-space measure per ray and in total. In one set, lines block the tail past a
        /// crossing; in the other, only the label hull is blocked. The avoid methods change both
        /// sets but measure only the first, and the preview method measures without changing
        /// anything.
        /// </summary>
        private class LabelledPoint
        {
            private const double β = CalloutLabelSystem.FreeSpaceMetricβ;

            private readonly CalloutLabelSystem system;

            /// <summary>
            /// Sorted ascending and non-overlapping. An interval [A, B) on ray k means the label
            /// center may sit anywhere from A to B along that ray, and an empty list means the ray
            /// is fully blocked.
            /// </summary>
            private readonly List<HalfOpenInterval>[] rayFreeIntervals;

            /// <summary>
            /// measureFreeSpace of each ray's free intervals, lowered by whatever each block
            /// removes. It starts at 1000 per ray, the measure of [0, ∞).
            /// </summary>
            private readonly double[] rayFreeSpace;

            // Free intervals when the tail is allowed to cross lines.
            private readonly List<HalfOpenInterval>[] rayFreeIntervalsAllowingTailLineCrossover;

            public int PointId => pointId;

            /// <summary>
            /// Total used both to pick the next point and to score candidates for other points.
            /// </summary>
            public double FreeSpace => freeSpace;

            /// <summary>
            /// Smallest first start over all rays in the no-crossover lists, or +∞ when every ray
            /// is blocked.
            /// </summary>
            public double ClosestFreeIntervalStart => this.rayFreeIntervals.Min(
                intervals => intervals.Count == 0 ? double.PositiveInfinity : intervals[0].A);

            public int NumCallsToAvoidCollisionWithPoint => this.numCallsToAvoidCollisionWithPoint;

            public int NumCallsToAvoidCollisionWithLine => this.numCallsToAvoidCollisionWithLine;

            public int NumCallsToAvoidCollisionWithLabel => this.numCallsToAvoidCollisionWithLabel;

            public int NumCallsToPreviewFreeSpaceAfterAvoidingCollisionWithLabel =>
                this.numCallsToPreviewFreeSpaceAfterAvoidingCollisionWithLabel;

            public int NumRaysForAvoidCollisionWithPoint => this.numRaysForAvoidCollisionWithPoint;

            public int NumRaysForAvoidCollisionWithLine => this.numRaysForAvoidCollisionWithLine;

            public int NumRaysForAvoidCollisionWithLabel => this.numRaysForAvoidCollisionWithLabel;

            public int NumRaysForPreviewFreeSpaceAfterAvoidingCollisionWithLabel =>
                this.numRaysForPreviewFreeSpaceAfterAvoidingCollisionWithLabel;

            public Point Position => position;

            private int pointId;

            private Point position;

            private Size labelSize;

            private AABB labelBox;

            /// <summary>
            /// Sum of rayFreeSpace over all rays, 180 × 1000 = 180000 right after Init.
            /// </summary>
            private double freeSpace;

            private int numCallsToAvoidCollisionWithPoint;

            private int numCallsToAvoidCollisionWithLine;

            private int numCallsToAvoidCollisionWithLabel;

            private int numCallsToPreviewFreeSpaceAfterAvoidingCollisionWithLabel;

            private int numRaysForAvoidCollisionWithPoint;

            private int numRaysForAvoidCollisionWithLine;

            private int numRaysForAvoidCollisionWithLabel;

            private int numRaysForPreviewFreeSpaceAfterAvoidingCollisionWithLabel;

            public LabelledPoint(CalloutLabelSystem system)
            {
                this.system = system;
                // The lists start with a placeholder (0, 0) entry and only become usable after
                // Init resets them.
                this.rayFreeIntervals = new List<HalfOpenInterval>[CalloutLabelSystem.RaysPerPoint];
                this.rayFreeSpace = new double[CalloutLabelSystem.RaysPerPoint];
                this.rayFreeIntervalsAllowingTailLineCrossover = new List<HalfOpenInterval>[CalloutLabelSystem.RaysPerPoint];
                var initialInterval = new HalfOpenInterval(0.0, 0.0);
                for (int rayIdx = 0; rayIdx < this.rayFreeIntervals.Length; rayIdx++)
                {
                    this.rayFreeIntervals[rayIdx] = new List<HalfOpenInterval>() { initialInterval };
                    this.rayFreeIntervalsAllowingTailLineCrossover[rayIdx] = new List<HalfOpenInterval>() { initialInterval };
                }
            }

            public void Init(int pointId, Point position, Size labelSize)
            {
                this.pointId = pointId;
                this.position = position;
                this.labelSize = labelSize;

                this.numCallsToAvoidCollisionWithPoint = 0;
                this.numCallsToAvoidCollisionWithLine = 0;
                this.numCallsToAvoidCollisionWithLabel = 0;
                this.numCallsToPreviewFreeSpaceAfterAvoidingCollisionWithLabel = 0;

                this.numRaysForAvoidCollisionWithPoint = 0;
                this.numRaysForAvoidCollisionWithLine = 0;
                this.numRaysForAvoidCollisionWithLabel = 0;
                this.numRaysForPreviewFreeSpaceAfterAvoidingCollisionWithLabel = 0;

                double halfWidth = 0.5 * labelSize.Width;
                double halfHeight = 0.5 * labelSize.Height;
                // Label box centered on the point itself. Placements reuse it by translating it
                // along a ray.
                this.labelBox = new AABB(
                    position.X - halfWidth, position.X + halfWidth, position.Y - halfHeight, position.Y + halfHeight);

                // Initially every ray is free from the point outwards.
                var initialInterval = new HalfOpenInterval(0.0, double.PositiveInfinity);
                // 1000 is the measure of the full [0, ∞) interval, 1000·(e^0 − e^−∞), so the
                // totals agree with measureFreeSpace from the start.
                double space = 1000.0;
                this.freeSpace = space * this.rayFreeSpace.Length;

                foreach (var intervals in this.rayFreeIntervals)
                {
                    intervals.Clear();
                    intervals.Add(initialInterval);
                }
                foreach (var intervals in this.rayFreeIntervalsAllowingTailLineCrossover)
                {
                    intervals.Clear();
                    intervals.Add(initialInterval);
                }
                Array.Fill(this.rayFreeSpace, space);
            }

            // For each ray whose earliest free interval starts close enough to the earliest start over all rays,
            // a candidate label is placed at the start of that interval.
            public void GetCandidatePlacements(bool allowTailLineCrossover, List<PlacedLabel> candidates)
            {
                // Example: first starts of 60, 60.005 and 61 give a threshold of 60.01, so only
                // the first two rays produce candidates. If every list is empty, the threshold is
                // +∞ and the strict test below admits no ray.
                double worstCaseThreshold = allowTailLineCrossover
                    ? this.rayFreeIntervalsAllowingTailLineCrossover.Min(
                        intervals => intervals.Count == 0 ? double.PositiveInfinity : intervals[0].A)
                          + CalloutLabelSystem.RayCandidateThreshold
                    : this.rayFreeIntervals.Min(
                        intervals => intervals.Count == 0 ? double.PositiveInfinity : intervals[0].A)
                          + CalloutLabelSystem.RayCandidateThreshold;
                var rayFreeIntervals = allowTailLineCrossover
                    ? this.rayFreeIntervalsAllowingTailLineCrossover : this.rayFreeIntervals;
                // Square of pointRadius around the point, stored as each candidate's AnchorBox.
                var centerBox = new AABB(this.position, this.system.pointRadius);
                for (int rayIdx = 0; rayIdx < CalloutLabelSystem.RaysPerPoint; rayIdx++)
                {
                    var intervalsForRay = rayFreeIntervals[rayIdx];
                    double earliestFreeIntervalStart = intervalsForRay.Count == 0
                        ? double.PositiveInfinity : intervalsForRay[0].A;
                    if (earliestFreeIntervalStart < worstCaseThreshold)
                    {
                        var rayDirection = this.system.rayDirections[rayIdx];
                        var rayNormal = this.system.rayNormals[rayIdx];
                        // The label center sits at the start of the ray's first free interval, the
                        // nearest allowed spot. The two tail base corners lie tailHalfThickness to
                        // either side of it, across the ray.
                        var labelPlacedCenter = this.position +
                            earliestFreeIntervalStart * rayDirection;
                        var placedLabelBox = this.labelBox.Translate(labelPlacedCenter - this.position);
                        var placedTailBase1 = labelPlacedCenter + this.system.tailHalfThickness * rayNormal;
                        var placedTailBase2 = labelPlacedCenter - this.system.tailHalfThickness * rayNormal;
                        var candidate = new PlacedLabel(
                            this.position, centerBox, labelPlacedCenter, placedLabelBox, placedTailBase1,
                            placedTailBase2);
                        candidates.Add(candidate);
                    }
                }
            }

            // Blocks, on each affected ray, the placements at which the label or tail would collide with the given
            // point.
            public void AvoidCollisionWithPoint(Point p)
            {
                this.numCallsToAvoidCollisionWithPoint++;

                var pBox = new AABB(p, this.system.pointRadius);
                // The self buffer applies only when the coordinates exactly match this point's
                // position.
                var bufferedLabelBox = this.labelBox.Expand(
                    p.X == this.position.X && p.Y == this.position.Y 
                        ? CalloutLabelSystem.LabelSelfPointBuffer : CalloutLabelSystem.LabelPointBuffer);

                void processRaySet(int startIdx, int finishIdx)
                {
                    // Counts the rays processed, an inclusive range.
                    this.numRaysForAvoidCollisionWithPoint += finishIdx - startIdx + 1;
                    for (int rayIdx = startIdx; rayIdx <= finishIdx; rayIdx++)
                    {
                        var direction = this.system.rayDirections[rayIdx];
                        var collisionIntervalLabelWithPoint = this.system
                            .getCollisionIntervalOfBoxWithBox(in bufferedLabelBox, direction, in pBox);
                        double? collisionFinishTimeTailWithPoint =
                            this.system.getCollisionFinishTimeOfTailWithPoint(
                                this.position, direction, p, this.system.pointRadius);
                        // Blocks from when the label box first touches the point until the later
                        // of two events: the box leaving it, or the widening tail no longer
                        // reaching it. A tail that never hits leaves the label range as it is.
                        var combined = new HalfOpenInterval(
                            collisionIntervalLabelWithPoint.A, Math.Max(
                                collisionIntervalLabelWithPoint.B,
                                collisionFinishTimeTailWithPoint ?? double.NegativeInfinity));

                        var intervals = this.rayFreeIntervals[rayIdx];
                        double space = this.blockInterval(intervals, combined);
                        this.rayFreeSpace[rayIdx] -= space;
                        this.freeSpace -= space;

                        // No space measurement needed for this.
                        this.blockIntervalNoMeasure(
                            this.rayFreeIntervalsAllowingTailLineCrossover[rayIdx], combined);
                    }
                }

                // Half the diagonal of the buffered box, the radius of a circle that encloses it,
                // used for the angular window.
                double halfGapFraction = 0.5;
                double effectiveRadiusForLabel =
                    halfGapFraction * (bufferedLabelBox.TopRight - bufferedLabelBox.BottomLeft).Length;

                var vectorToPoint = p - this.position;
                double distanceToPoint = vectorToPoint.Length;
                // At this distance or closer, the circle can meet the point in every direction,
                // and the asin below would get an argument of at least 1.
                if (distanceToPoint
                    <= effectiveRadiusForLabel + this.system.pointRadius)
                {
                    // Too close to the anchor, so every ray is affected.
                    processRaySet(0, 179);
                    return;
                }

                double angleToPoint = this.getAngleToPoint(p);
                // Half-angle of the cone, seen from this point, within which the enclosing circle
                // moving outward can reach the point's circle: asin((R + r) / d).
                double angleDelta =
                    Math.Asin((effectiveRadiusForLabel + this.system.pointRadius) / distanceToPoint);
                double angleLowerBound = angleToPoint - angleDelta;
                double angleUpperBound = angleToPoint + angleDelta;

                // Floor and Ceiling widen the window to whole rays. Example: an angle of 0 with
                // delta 0.1 rad gives floor(−2.86) = −3 and ceil(2.86) = 3, and −3 wraps to 177,
                // so rays 177–179 and 0–3 are processed.
                int raySearchStartIdx = (int)Math.Floor(CalloutLabelSystem.InverseAngleBetweenRays * angleLowerBound);
                int raySearchEndIdx = (int)Math.Ceiling(CalloutLabelSystem.InverseAngleBetweenRays * angleUpperBound);

                // Shifts both indices by whole turns into the range 0 to 179.
                while (raySearchStartIdx < 0)
                {
                    raySearchStartIdx += CalloutLabelSystem.RaysPerPoint;
                }
                while (raySearchStartIdx >= CalloutLabelSystem.RaysPerPoint)
                {
                    raySearchStartIdx -= CalloutLabelSystem.RaysPerPoint;
                }
                while (raySearchEndIdx < 0)
                {
                    raySearchEndIdx += CalloutLabelSystem.RaysPerPoint;
                }
                while (raySearchEndIdx >= CalloutLabelSystem.RaysPerPoint)
                {
                    raySearchEndIdx -= CalloutLabelSystem.RaysPerPoint;
                }

                if (raySearchStartIdx <= raySearchEndIdx)
                {
                    // e.g. search rays between rays 10 and 20
                    processRaySet(raySearchStartIdx, raySearchEndIdx);
                }
                else
                {
                    // e.g. search rays between rays 175 and 180, then 1 and 5.
                    processRaySet(raySearchStartIdx, CalloutLabelSystem.RaysPerPoint - 1);
                    processRaySet(0, raySearchEndIdx);
                }
            }

            // Blocks, on each affected ray, the placements at which the label or tail would collide with the given
            // line segment.
            public void AvoidCollisionWithLine(Point p1, Point p2)
            {
                this.numCallsToAvoidCollisionWithLine++;

                // Two grown boxes are used. expandedLabelBox, grown by half the line thickness
                // plus LabelLineBuffer, meets the segment body. bufferedLabelBox, grown by
                // LabelPointBuffer, meets the endpoint squares.
                double halfLineThickness = 0.5 * this.system.lineThickness;
                var expandedLabelBox = this.labelBox.Expand(halfLineThickness + LabelLineBuffer);
                var bufferedLabelBox = this.labelBox.Expand(CalloutLabelSystem.LabelPointBuffer);
                var p1Box = new AABB(p1, this.system.pointRadius);
                var p2Box = new AABB(p2, this.system.pointRadius);

                void processRaySet(int startIdx, int finishIdx)
                {
                    this.numRaysForAvoidCollisionWithLine += finishIdx - startIdx + 1;
                    for (int rayIdx = startIdx; rayIdx <= finishIdx; rayIdx++)
                    {
                        var direction = this.system.rayDirections[rayIdx];

                        var collisionIntervalLabelWithPoint1 = this.system
                            .getCollisionIntervalOfBoxWithBox(in bufferedLabelBox, direction, in p1Box);
                        double? collisionFinishTimeTailWithPoint1 =
                            this.system.getCollisionFinishTimeOfTailWithPoint(
                                this.position, direction, p1, this.system.pointRadius);

                        var collisionIntervalLabelWithPoint2 = this.system
                            .getCollisionIntervalOfBoxWithBox(in bufferedLabelBox, direction, in p2Box);
                        double? collisionFinishTimeTailWithPoint2 =
                            this.system.getCollisionFinishTimeOfTailWithPoint(
                                this.position, direction, p2, this.system.pointRadius);

                        // Each endpoint is blocked the same way AvoidCollisionWithPoint blocks a
                        // point.
                        var pointBlockInterval = new HalfOpenInterval(
                            collisionIntervalLabelWithPoint1.A, Math.Max(
                                collisionIntervalLabelWithPoint1.B,
                                collisionFinishTimeTailWithPoint1 ?? double.NegativeInfinity));
                        
                        var pointBlockInterval2 = new HalfOpenInterval(
                            collisionIntervalLabelWithPoint2.A, Math.Max(
                                collisionIntervalLabelWithPoint2.B,
                                collisionFinishTimeTailWithPoint2 ?? double.NegativeInfinity));

                        // Times at which each corner of the grown box, moving along the ray,
                        // crosses the segment. A moving axis-aligned box first meets a segment
                        // when a corner crosses it or an endpoint enters the box, so the earliest
                        // and latest of these six events bound the blocked range.
                        double? collisionFinishTimeLabelExpandedTopLeftWithLine =
                            this.system.getCollisionTimeOfPointWithLineSegment(
                                expandedLabelBox.TopLeft, direction, p1, p2);
                        double? collisionFinishTimeLabelExpandedTopRightWithLine =
                            this.system.getCollisionTimeOfPointWithLineSegment(
                                expandedLabelBox.TopRight, direction, p1, p2);
                        double? collisionFinishTimeLabelExpandedBottomLeftWithLine =
                            this.system.getCollisionTimeOfPointWithLineSegment(
                                expandedLabelBox.BottomLeft, direction, p1, p2);
                        double? collisionFinishTimeLabelExpandedBottomRightWithLine =
                            this.system.getCollisionTimeOfPointWithLineSegment(
                                expandedLabelBox.BottomRight, direction, p1, p2);

                        // The box center starts at this point, so this is where the ray itself,
                        // and with it the tail's center line, crosses the segment.
                        double? collisionFinishTimeLabelCenterWithLine =
                            this.system.getCollisionTimeOfPointWithLineSegment(
                                this.position, direction, p1, p2);

                        // Missing events count as +∞ for the minimum and −∞ for the maximum. If
                        // none occur, A = +∞ and B = −∞, which blocks nothing.
                        double clampedInfiniteFinishTimeLabelExpandedHull = MathHelpers.Min6(
                            collisionFinishTimeLabelExpandedTopLeftWithLine ?? double.PositiveInfinity,
                            collisionFinishTimeLabelExpandedTopRightWithLine ?? double.PositiveInfinity,
                            collisionFinishTimeLabelExpandedBottomLeftWithLine ?? double.PositiveInfinity,
                            collisionFinishTimeLabelExpandedBottomRightWithLine ?? double.PositiveInfinity,
                            pointBlockInterval.IsEmpty
                                ? double.PositiveInfinity : pointBlockInterval.A,
                            pointBlockInterval2.IsEmpty
                                ? double.PositiveInfinity : pointBlockInterval2.A);
                        double clampedFiniteFinishTimeLabelExpandedHull = MathHelpers.Max6(
                            collisionFinishTimeLabelExpandedTopLeftWithLine ?? double.NegativeInfinity,
                            collisionFinishTimeLabelExpandedTopRightWithLine ?? double.NegativeInfinity,
                            collisionFinishTimeLabelExpandedBottomLeftWithLine ?? double.NegativeInfinity,
                            collisionFinishTimeLabelExpandedBottomRightWithLine ?? double.NegativeInfinity,
                            pointBlockInterval.IsEmpty ? double.NegativeInfinity : pointBlockInterval.B,
                            pointBlockInterval2.IsEmpty ? double.NegativeInfinity : pointBlockInterval2.B);

                        var collisionInterval = new HalfOpenInterval(
                            clampedInfiniteFinishTimeLabelExpandedHull,
                            clampedFiniteFinishTimeLabelExpandedHull);

                        // A missing crossing compares false, and so does one within half the line
                        // thickness of the point. Neither extends the block to infinity, so a
                        // point lying on the line is not cut off in that direction.
                        double a = collisionInterval.A;
                        // Without crossover, a ray whose tail crosses the line blocks everything beyond.
                        var combined = new HalfOpenInterval(
                            a, collisionFinishTimeLabelCenterWithLine > this.system.lineThickness * 0.5
                                ? double.PositiveInfinity : clampedFiniteFinishTimeLabelExpandedHull);

                        var intervals = this.rayFreeIntervals[rayIdx];
                        double space = this.blockInterval(intervals, combined);
                        this.rayFreeSpace[rayIdx] -= space;
                        this.freeSpace -= space;

                        // No space measurement needed for this.
                        this.blockIntervalNoMeasure(
                            this.rayFreeIntervalsAllowingTailLineCrossover[rayIdx], collisionInterval);
                    }
                }

                double halfGapFraction = 0.5;
                double effectiveRadiusForBufferedLabel =
                    halfGapFraction * (bufferedLabelBox.TopRight - bufferedLabelBox.BottomLeft).Length;
                double effectiveRadiusForLabel =
                    halfGapFraction * (expandedLabelBox.TopRight - expandedLabelBox.BottomLeft).Length;

                var vectorToPoint1 = p1 - this.position;
                var vectorToPoint2 = p2 - this.position;
                double distanceToPoint1 = vectorToPoint1.Length;
                double distanceToPoint2 = vectorToPoint2.Length;

                var closestPointOnLine = this.system.getClosestPointOnLineSegment(p1, p2, position);
                // All rays are processed if either endpoint is within the buffered circle plus
                // pointRadius, or if the segment passes within the expanded box's circle. The
                // endpoint tests also keep both asin arguments below 1.
                double distanceLimit = effectiveRadiusForBufferedLabel + this.system.pointRadius;
                // Too close to the line, so every ray is affected.
                if (distanceToPoint1 <= distanceLimit || distanceToPoint2 <= distanceLimit
                    || (closestPointOnLine - position).LengthSquared <= effectiveRadiusForLabel * effectiveRadiusForLabel)
                {
                    processRaySet(0, 179);
                    return;
                }

                // Past those limits the segment subtends less than half a turn, so its rays lie on
                // the shorter arc between the endpoint angles, widened by each endpoint's margin.
                // Example: 170° and −170° differ by 340°, so they are remapped to 170° and 190°.
                double projectedAngle1 = this.getAngleToPoint(p1);
                double projectedAngle2 = this.getAngleToPoint(p2);
                if (Math.Abs(projectedAngle1 - projectedAngle2) > Math.PI)
                {
                    // The line straddles the angle wrap-around, so measure both angles in [0, 2π).
                    projectedAngle1 = this.normalizeAngle(projectedAngle1);
                    projectedAngle2 = this.normalizeAngle(projectedAngle2);
                }
                double delta1 = Math.Asin(distanceLimit / distanceToPoint1);
                double delta2 = Math.Asin(distanceLimit / distanceToPoint2);

                double minimumAngle = Math.Min(projectedAngle1 - delta1, projectedAngle2 - delta2);
                double maximumAngle = Math.Max(projectedAngle1 + delta1, projectedAngle2 + delta2);
                int raySearchStartIdx =
                    (int)Math.Floor(CalloutLabelSystem.InverseAngleBetweenRays * minimumAngle);
                int raySearchEndIdx =
                    (int)Math.Ceiling(CalloutLabelSystem.InverseAngleBetweenRays * maximumAngle);

                while (raySearchStartIdx < 0)
                {
                    raySearchStartIdx += CalloutLabelSystem.RaysPerPoint;
                }
                while (raySearchStartIdx >= CalloutLabelSystem.RaysPerPoint)
                {
                    raySearchStartIdx -= CalloutLabelSystem.RaysPerPoint;
                }
                while (raySearchEndIdx < 0)
                {
                    raySearchEndIdx += CalloutLabelSystem.RaysPerPoint;
                }
                while (raySearchEndIdx >= CalloutLabelSystem.RaysPerPoint)
                {
                    raySearchEndIdx -= CalloutLabelSystem.RaysPerPoint;
                }

                if (raySearchStartIdx <= raySearchEndIdx)
                {
                    // e.g. search rays between rays 10 and 20
                    processRaySet(raySearchStartIdx, raySearchEndIdx);
                }
                else
                {
                    // e.g. search rays between rays 175 and 180, then 1 and 5.
                    processRaySet(raySearchStartIdx, CalloutLabelSystem.RaysPerPoint - 1);
                    processRaySet(0, raySearchEndIdx);
                }
            }

            // Processes free interval usage based on an additional placed label from a more salient point before
            // this point-label was processed.
            public void AvoidCollisionWithLabel(PlacedLabel label)
            {
                // Blocks the same label interval in both sets of lists, measuring only the
                // no-crossover set.
                void processRaySet(int startIdx, int finishIdx)
                {
                    this.numRaysForAvoidCollisionWithLabel += finishIdx - startIdx + 1;
                    for (int rayIdx = startIdx; rayIdx <= finishIdx; rayIdx++)
                    {
                        var collisionInterval = this.getCollisionIntervalWithLabel(
                            label, this.system.rayDirections[rayIdx]);
                        var intervals = this.rayFreeIntervals[rayIdx];
                        double space = this.blockInterval(intervals, collisionInterval);
                        this.rayFreeSpace[rayIdx] -= space;
                        this.freeSpace -= space;

                        // No space measurement needed for this.
                        this.blockIntervalNoMeasure(
                            this.rayFreeIntervalsAllowingTailLineCrossover[rayIdx], collisionInterval);
                    }
                }

                this.numCallsToAvoidCollisionWithLabel++;

                // This label's radius uses its unbuffered box, and the placed label's radius uses
                // its CenterBox. LabelLabelBuffer is added separately in the distance tests.
                double halfGapFraction = 0.5;
                double effectiveRadiusForLabel =
                    halfGapFraction * (this.labelBox.TopRight - this.labelBox.BottomLeft).Length;
                double halfGapFraction2 = 0.5;
                double effectiveRadiusForLabel2 =
                    halfGapFraction2 * (label.CenterBox.TopRight - label.CenterBox.BottomLeft).Length;

                var vectorToAnchor = label.Anchor - this.position;
                var vectorToCenter = label.Center - this.position;
                double distanceToAnchor = vectorToAnchor.Length;
                double distanceToCenter = vectorToCenter.Length;

                var closestPointOnTail =
                    this.system.getClosestPointOnLineSegment(label.Anchor, label.Center, this.position);
                // All rays are processed if the placed anchor, the placed center, or the nearest
                // point on the placed tail's center line is within the matching sum of radii and
                // buffers. The first two tests also keep both asin arguments below 1.
                if (distanceToAnchor <= effectiveRadiusForLabel + this.system.pointRadius + LabelLabelBuffer
                    || distanceToCenter <= effectiveRadiusForLabel + effectiveRadiusForLabel2 + LabelLabelBuffer
                    || (closestPointOnTail - this.position).LengthSquared <= (effectiveRadiusForLabel 
                        + this.system.tailHalfThickness) * (effectiveRadiusForLabel + this.system.tailHalfThickness))
                {
                    processRaySet(0, 179);
                    return;
                }

                // The window runs between the angles to the placed anchor and to the placed
                // center, widened by each one's asin margin, with the same seam handling as for
                // lines.
                double angleToAnchor = this.getAngleToPoint(label.Anchor);
                double angleToCenter = this.getAngleToPoint(label.Center);
                double minimumAngle;
                double maximumAngle;
                double delta1;
                double delta2;
                if (Math.Abs(angleToAnchor - angleToCenter) > Math.PI)
                {
                    // The label straddles the angle wrap-around, so measure both angles in [0, 2π).
                    double angleToAnchorTemp = this.normalizeAngle(angleToAnchor);
                    double angleToCenterTemp = this.normalizeAngle(angleToCenter);
                    delta1 = Math.Asin((effectiveRadiusForLabel + this.system.pointRadius + LabelLabelBuffer)
                        / distanceToAnchor);
                    delta2 = Math.Asin((effectiveRadiusForLabel + effectiveRadiusForLabel2 + LabelLabelBuffer)
                        / distanceToCenter);
                    minimumAngle = Math.Min(angleToAnchorTemp - delta1, angleToCenterTemp - delta2);
                    maximumAngle = Math.Max(angleToAnchorTemp + delta1, angleToCenterTemp + delta2);
                }
                else
                {
                    delta1 = Math.Asin((effectiveRadiusForLabel + this.system.pointRadius + LabelLabelBuffer)
                        / distanceToAnchor);
                    delta2 = Math.Asin((effectiveRadiusForLabel + effectiveRadiusForLabel2 + LabelLabelBuffer)
                        / distanceToCenter);
                    minimumAngle = Math.Min(angleToAnchor - delta1, angleToCenter - delta2);
                    maximumAngle = Math.Max(angleToAnchor + delta1, angleToCenter + delta2);
                }

                int raySearchStartIdx =
                    (int)Math.Floor(CalloutLabelSystem.InverseAngleBetweenRays * minimumAngle);
                int raySearchEndIdx =
                    (int)Math.Ceiling(CalloutLabelSystem.InverseAngleBetweenRays * maximumAngle);

                while (raySearchStartIdx < 0)
                {
                    raySearchStartIdx += CalloutLabelSystem.RaysPerPoint;
                }
                while (raySearchStartIdx >= CalloutLabelSystem.RaysPerPoint)
                {
                    raySearchStartIdx -= CalloutLabelSystem.RaysPerPoint;
                }
                while (raySearchEndIdx < 0)
                {
                    raySearchEndIdx += CalloutLabelSystem.RaysPerPoint;
                }
                while (raySearchEndIdx >= CalloutLabelSystem.RaysPerPoint)
                {
                    raySearchEndIdx -= CalloutLabelSystem.RaysPerPoint;
                }

                if (raySearchStartIdx <= raySearchEndIdx)
                {
                    // e.g. search rays between rays 10 and 20
                    processRaySet(raySearchStartIdx, raySearchEndIdx);
                }
                else
                {
                    // e.g. search rays between rays 175 and 180, then 1 and 5.
                    processRaySet(raySearchStartIdx, CalloutLabelSystem.RaysPerPoint - 1);
                    processRaySet(0, raySearchEndIdx);
                }
            }

            /// <summary>
            /// Returns what this point's total free space would become if the label were blocked,
            /// changing no interval list; only the diagnostic counters move. It copies the culling
            /// and interval of AvoidCollisionWithLabel, so the two must change together for scores
            /// to match the real effect.
            /// </summary>
            public double PreviewFreeSpaceAfterAvoidingCollisionWithLabel(PlacedLabel label)
            {
                double processRaySet(int startIdx, int finishIdx)
                {
                    this.numRaysForPreviewFreeSpaceAfterAvoidingCollisionWithLabel += finishIdx - startIdx + 1;
                    double added = 0.0;
                    for (int rayIdx = startIdx; rayIdx <= finishIdx; rayIdx++)
                    {
                        var collisionInterval = this.getCollisionIntervalWithLabel(
                            label, this.system.rayDirections[rayIdx]);
                        var intervals = this.rayFreeIntervals[rayIdx];
                        added += this.previewBlockInterval(intervals, collisionInterval);
                    }
                    return added;
                }

                this.numCallsToPreviewFreeSpaceAfterAvoidingCollisionWithLabel++;

                double halfGapFraction = 0.5;
                double effectiveRadiusForLabel =
                    halfGapFraction * (this.labelBox.TopRight - this.labelBox.BottomLeft).Length;
                double halfGapFraction2 = 0.5;
                double effectiveRadiusForLabel2 =
                    halfGapFraction2 * (label.CenterBox.TopRight - label.CenterBox.BottomLeft).Length;

                var vectorToAnchor = label.Anchor - this.position;
                var vectorToCenter = label.Center - this.position;
                double distanceToAnchor = vectorToAnchor.Length;
                double distanceToCenter = vectorToCenter.Length;

                var closestPointOnTail =
                    this.system.getClosestPointOnLineSegment(label.Anchor, label.Center, this.position);
                if (distanceToAnchor <= effectiveRadiusForLabel + this.system.pointRadius + LabelLabelBuffer
                    || distanceToCenter <= effectiveRadiusForLabel + effectiveRadiusForLabel2 + LabelLabelBuffer
                    || (closestPointOnTail - this.position).LengthSquared
                        <= (effectiveRadiusForLabel + this.system.tailHalfThickness)
                        * (effectiveRadiusForLabel + this.system.tailHalfThickness))
                {
                    // Larger results mean the point keeps more room, which is what the maximin
                    // scoring maximises.
                    return this.freeSpace - processRaySet(0, 179);
                }

                double angleToAnchor = this.getAngleToPoint(label.Anchor);
                double angleToCenter = this.getAngleToPoint(label.Center);
                double minimumAngle;
                double maximumAngle;
                double delta1;
                double delta2;
                if (Math.Abs(angleToAnchor - angleToCenter) > Math.PI)
                {
                    // The label straddles the angle wrap-around, so measure both angles in [0, 2π).
                    double angleToAnchorTemp = this.normalizeAngle(angleToAnchor);
                    double angleToCenterTemp = this.normalizeAngle(angleToCenter);
                    delta1 = Math.Asin((effectiveRadiusForLabel + this.system.pointRadius + LabelLabelBuffer)
                        / distanceToAnchor);
                    delta2 = Math.Asin((effectiveRadiusForLabel + effectiveRadiusForLabel2 + LabelLabelBuffer)
                        / distanceToCenter);
                    minimumAngle = Math.Min(angleToAnchorTemp - delta1, angleToCenterTemp - delta2);
                    maximumAngle = Math.Max(angleToAnchorTemp + delta1, angleToCenterTemp + delta2);
                }
                else
                {
                    delta1 = Math.Asin((effectiveRadiusForLabel + this.system.pointRadius + LabelLabelBuffer)
                        / distanceToAnchor);
                    delta2 = Math.Asin((effectiveRadiusForLabel + effectiveRadiusForLabel2 + LabelLabelBuffer)
                        / distanceToCenter);
                    minimumAngle = Math.Min(angleToAnchor - delta1, angleToCenter - delta2);
                    maximumAngle = Math.Max(angleToAnchor + delta1, angleToCenter + delta2);
                }

                int raySearchStartIdx =
                    (int)Math.Floor(CalloutLabelSystem.InverseAngleBetweenRays * minimumAngle);
                int raySearchEndIdx =
                    (int)Math.Ceiling(CalloutLabelSystem.InverseAngleBetweenRays * maximumAngle);

                while (raySearchStartIdx < 0)
                {
                    raySearchStartIdx += CalloutLabelSystem.RaysPerPoint;
                }
                while (raySearchStartIdx >= CalloutLabelSystem.RaysPerPoint)
                {
                    raySearchStartIdx -= CalloutLabelSystem.RaysPerPoint;
                }
                while (raySearchEndIdx < 0)
                {
                    raySearchEndIdx += CalloutLabelSystem.RaysPerPoint;
                }
                while (raySearchEndIdx >= CalloutLabelSystem.RaysPerPoint)
                {
                    raySearchEndIdx -= CalloutLabelSystem.RaysPerPoint;
                }

                if (raySearchStartIdx <= raySearchEndIdx)
                {
                    // e.g. search rays between rays 10 and 20
                    return this.freeSpace - processRaySet(raySearchStartIdx, raySearchEndIdx);
                }
                else
                {
                    // e.g. search rays between rays 175 and 180, then 1 and 5.
                    return this.freeSpace - processRaySet(raySearchStartIdx, CalloutLabelSystem.RaysPerPoint - 1)
                        - processRaySet(0, raySearchEndIdx);
                }
            }

            // We want to output for each point the free segments that are allowable given no crossovers.
            public void GetFreeSegments(bool allowTailLineCrossover, List<(Point, Point)> output)
            {
                // Turns each free interval into a world-space segment from A to B along its ray,
                // capping an unbounded end at 2000 units so the output stays finite.
                var intervalsPerRay =
                    allowTailLineCrossover ? this.rayFreeIntervalsAllowingTailLineCrossover : this.rayFreeIntervals;
                for (int rayIdx = 0; rayIdx < CalloutLabelSystem.RaysPerPoint; rayIdx++)
                {
                    var ray = this.system.rayDirections[rayIdx];
                    var intervals = intervalsPerRay[rayIdx];
                    foreach (var intv in intervals)
                    {
                        output.Add((position + intv.A * ray, position + Math.Min(intv.B, 2000.0) * ray));
                    }
                }
            }

            /// <summary>
            /// Splits p into a distance along each ray and a distance to the side of it. The
            /// along-ray part is moved onto the nearest free-interval boundary, and the ray whose
            /// boundary point is nearest p by squared distance gives the result.
            /// </summary>
            public Point? GetClosestFreePoint(Point p, bool allowTailLineCrossover)
            {
                Point? result = null;
                double leastDistSq = double.PositiveInfinity;
                var pointVec = p - this.position;
                for (int rayIdx = 0; rayIdx < CalloutLabelSystem.RaysPerPoint; rayIdx++)
                {
                    var ray = this.system.rayDirections[rayIdx];
                    var normal = this.system.rayNormals[rayIdx];

                    // Get the nearest distance to the point on the infinite extended ray in this direction.
                    double nearestDistanceOnRay = Vector.Multiply(pointVec, ray);
                    var intervals = allowTailLineCrossover
                        ? this.rayFreeIntervalsAllowingTailLineCrossover[rayIdx] : this.rayFreeIntervals[rayIdx];
                    // The list is sorted, so p is either inside this first interval ending beyond
                    // it or in the gap just before it.
                    int containingOrClosestIntervalIdx = intervals.FindIndex(i => i.B > nearestDistanceOnRay);
                    double distSq = double.PositiveInfinity;
                    double dist = 0.0;
                    // No interval ends beyond p, so it snaps back to the end of the last interval,
                    // or the ray is skipped if it has none.
                    if (containingOrClosestIntervalIdx == -1)
                    {
                        // i.e. either the ray is fully occupied or the point is to the right of the last interval.
                        if (intervals.Count > 0)
                        {
                            double behindDist = Math.Abs(Vector.Multiply(pointVec, normal));
                            dist = intervals[intervals.Count - 1].B - nearestDistanceOnRay;
                            distSq = dist * dist + behindDist * behindDist;
                        }
                    }
                    else
                    {
                        double behindDist = Math.Abs(Vector.Multiply(pointVec, normal));
                        var intv = intervals[containingOrClosestIntervalIdx];
                        // Even inside a free interval, the point moves to the nearer end: d1 ≤ 0
                        // reaches back to A, and d2 > 0 reaches forward to B.
                        if (intv.Contains(nearestDistanceOnRay))
                        {
                            double d1 = intv.A - nearestDistanceOnRay;
                            double d2 = intv.B - nearestDistanceOnRay;
                            dist = Math.Abs(d1) < d2 ? d1 : d2;
                        }
                        else if (containingOrClosestIntervalIdx == 0)
                        {
                            dist = intervals[0].A - nearestDistanceOnRay;
                        }
                        else
                        {
                            // Example: intervals [10, 20) and [50, ∞) with p at 30 along the ray
                            // give lowerDist = −10 and upperDist = 20, so the point 20 along the
                            // ray is chosen.
                            double lowerDist = intervals[containingOrClosestIntervalIdx - 1].B
                                - nearestDistanceOnRay;
                            double upperDist = intv.A - nearestDistanceOnRay;
                            dist = upperDist < Math.Abs(lowerDist) ? upperDist : lowerDist;
                        }
                        distSq = dist * dist + behindDist * behindDist;
                    }
                    if (distSq < leastDistSq)
                    {
                        leastDistSq = distSq;
                        // The result lies on the ray itself. behindDist only ranks the rays.
                        result = position + (nearestDistanceOnRay + dist) * ray;
                    }
                }
                return result;
            }

            // Measured from the positive x axis, in the range (-π, π].
            private double getAngleToPoint(Point p)
            {
                return Math.Atan2(p.Y - this.position.Y, p.X - this.position.X);
            }

            /// <summary>
            /// Shifts by whole turns into [0, 2π), so −170° becomes 190°. It is used only when two
            /// angles straddle the ±π seam.
            /// </summary>
            private double normalizeAngle(double angle)
            {
                while (angle < 0.0)
                {
                    angle += CalloutLabelSystem.TwoPI;
                }
                while (angle >= CalloutLabelSystem.TwoPI)
                {
                    angle -= CalloutLabelSystem.TwoPI;
                }

                return angle;
            }

            // Returns the interval along the ray direction over which this point's label or tail would collide with
            // the given placed label or its tail.
            private HalfOpenInterval getCollisionIntervalWithLabel(PlacedLabel label, Vector rayDirection)
            {
                // Combines four kinds of contact with a placed label: this label box against the
                // placed anchor, this box grown by LabelLabelBuffer against the placed box, this
                // tail wedge against the placed anchor and box corners, and this box against the
                // placed tail's sides. The result runs from the earliest start to the latest end,
                // so gaps between those ranges are blocked too.
                var bufferedToAvoidLabelBox = this.labelBox.Expand(CalloutLabelSystem.LabelLabelBuffer);

                var candidateLabelBox = label.CenterBox;
                var topLeft = candidateLabelBox.TopLeft;
                var topRight = candidateLabelBox.TopRight;
                var bottomLeft = candidateLabelBox.BottomLeft;
                var bottomRight = candidateLabelBox.BottomRight;
                var center = label.Center;
                var anchor = label.Anchor;
                var tailBase1 = label.TailBase1;
                var tailBase2 = label.TailBase2;

                var anchorAABB = label.AnchorBox;

                // This unbuffered box against the placed point's square, extended until this tail
                // stops reaching that point.
                var collisionIntervalOfCandidateLabelBoxWithCandidateAnchorPoint = this.system
                    .getCollisionIntervalOfBoxWithBox(in this.labelBox, rayDirection, in anchorAABB);
                double? collisionFinishTimeOfCandidateTailWithCandidateAnchorPoint =
                    this.system.getCollisionFinishTimeOfTailWithPoint(
                        this.position, rayDirection, anchor, this.system.pointRadius);

                var collisionIntervalOfBufferedLabelBoxWithCandidateLabelBox =
                    this.system.getCollisionIntervalOfBoxWithBox(
                        in bufferedToAvoidLabelBox, rayDirection, in candidateLabelBox);
                var anchorExpandedCombined = new HalfOpenInterval(
                    collisionIntervalOfCandidateLabelBoxWithCandidateAnchorPoint.A, Math.Max(
                        collisionIntervalOfCandidateLabelBoxWithCandidateAnchorPoint.B,
                        collisionFinishTimeOfCandidateTailWithCandidateAnchorPoint ?? double.NegativeInfinity));

                // The placed box's corners are treated as zero-radius points, and the latest time
                // this tail stops reaching one extends the box-against-box range.
                double? collisionFinishTimeOfTailWithCandidateTopLeft =
                    this.system.getCollisionFinishTimeOfTailWithPoint(
                        this.position, rayDirection, topLeft, 0.0);
                double? collisionFinishTimeOfTailWithCandidateTopRight =
                    this.system.getCollisionFinishTimeOfTailWithPoint(
                        this.position, rayDirection, topRight, 0.0);
                double? collisionFinishTimeOfTailWithCandidateBottomLeft =
                    this.system.getCollisionFinishTimeOfTailWithPoint(
                        this.position, rayDirection, bottomLeft, 0.0);
                double? collisionFinishTimeOfTailWithCandidateBottomRight =
                    this.system.getCollisionFinishTimeOfTailWithPoint(
                        this.position, rayDirection, bottomRight, 0.0);

                double collisionFinish2Infinite = MathHelpers.Max4(
                    collisionFinishTimeOfTailWithCandidateTopLeft ?? double.NegativeInfinity,
                    collisionFinishTimeOfTailWithCandidateTopRight ?? double.NegativeInfinity,
                    collisionFinishTimeOfTailWithCandidateBottomLeft ?? double.NegativeInfinity,
                    collisionFinishTimeOfTailWithCandidateBottomRight ?? double.NegativeInfinity);
                var tailCombined = new HalfOpenInterval(
                    collisionIntervalOfBufferedLabelBoxWithCandidateLabelBox.A,
                    Math.Max(collisionIntervalOfBufferedLabelBoxWithCandidateLabelBox.B, collisionFinish2Infinite));

                // If the ray from this point crosses the placed box's top, left or right edge, or
                // the placed tail's center line, at a positive distance, the end of the result is
                // made +∞ below. A missing crossing compares false.
                bool isInCollisionWithTailLine1 =
                    this.system.getCollisionTimeOfPointWithLineSegment(
                        this.position, rayDirection, topLeft, topRight) > 0.0;
                bool isInCollisionWithTailLine2 =
                    this.system.getCollisionTimeOfPointWithLineSegment(
                        this.position, rayDirection, topLeft, bottomLeft) > 0.0;
                bool isInCollisionWithTailLine3 =
                    this.system.getCollisionTimeOfPointWithLineSegment(
                        this.position, rayDirection, topRight, bottomRight) > 0.0;
                bool isInCollisionWithTailCenter =
                    this.system.getCollisionTimeOfPointWithLineSegment(
                        this.position, rayDirection, anchor, center) > 0.0;

                bool isInUnavoidableCollisionWithTailCenter =
                    isInCollisionWithTailLine1 || isInCollisionWithTailLine2
                    || isInCollisionWithTailLine3 || isInCollisionWithTailCenter;

                // Times at which each corner of this label box, moving along the ray, crosses
                // either side of the placed tail wedge, from a base corner to the anchor.
                double? tailToLabelTopLeftFace1 = this.system.getCollisionTimeOfPointWithLineSegment(
                    this.labelBox.TopLeft, rayDirection, tailBase1, anchor);
                double? tailToLabelTopLeftFace2 = this.system.getCollisionTimeOfPointWithLineSegment(
                    this.labelBox.TopLeft, rayDirection, tailBase2, anchor);
                double? tailToLabelTopRightFace1 = this.system.getCollisionTimeOfPointWithLineSegment(
                    this.labelBox.TopRight, rayDirection, tailBase1, anchor);
                double? tailToLabelTopRightFace2 = this.system.getCollisionTimeOfPointWithLineSegment(
                    this.labelBox.TopRight, rayDirection, tailBase2, anchor);
                double? tailToLabelBottomLeftFace1 = this.system.getCollisionTimeOfPointWithLineSegment(
                    this.labelBox.BottomLeft, rayDirection, tailBase1, anchor);
                double? tailToLabelBottomLeftFace2 = this.system.getCollisionTimeOfPointWithLineSegment(
                    this.labelBox.BottomLeft, rayDirection, tailBase2, anchor);
                double? tailToLabelBottomRightFace1 = this.system.getCollisionTimeOfPointWithLineSegment(
                    this.labelBox.BottomRight, rayDirection, tailBase1, anchor);
                double? tailToLabelBottomRightFace2 = this.system.getCollisionTimeOfPointWithLineSegment(
                    this.labelBox.BottomRight, rayDirection, tailBase2, anchor);

                // Start of the block: the earliest tail-side crossing, start of anchor contact or
                // start of box contact. Empty parts count as +∞.
                double clampedTailToLabelFinishTime = MathHelpers.Min3(
                    MathHelpers.Min8(
                        tailToLabelTopLeftFace1 ?? double.PositiveInfinity,
                        tailToLabelTopLeftFace2 ?? double.PositiveInfinity,
                        tailToLabelTopRightFace1 ?? double.PositiveInfinity,
                        tailToLabelTopRightFace2 ?? double.PositiveInfinity,
                        tailToLabelBottomLeftFace1 ?? double.PositiveInfinity,
                        tailToLabelBottomLeftFace2 ?? double.PositiveInfinity,
                        tailToLabelBottomRightFace1 ?? double.PositiveInfinity,
                        tailToLabelBottomRightFace2 ?? double.PositiveInfinity),
                    anchorExpandedCombined.IsEmpty
                        ? double.PositiveInfinity : anchorExpandedCombined.A,
                    tailCombined.IsEmpty
                        ? double.PositiveInfinity : tailCombined.A);
                double clampedTailToLabelInfiniteFinishTime = MathHelpers.Max8(
                    tailToLabelTopLeftFace1 ?? double.NegativeInfinity,
                    tailToLabelTopLeftFace2 ?? double.NegativeInfinity,
                    tailToLabelTopRightFace1 ?? double.NegativeInfinity,
                    tailToLabelTopRightFace2 ?? double.NegativeInfinity,
                    tailToLabelBottomLeftFace1 ?? double.NegativeInfinity,
                    tailToLabelBottomLeftFace2 ?? double.NegativeInfinity,
                    tailToLabelBottomRightFace1 ?? double.NegativeInfinity,
                    tailToLabelBottomRightFace2 ?? double.NegativeInfinity);

                // End of the block: the latest of these events, or +∞ when the ray crosses the
                // placed label or its tail.
                double clampedFiniteFinishTimeLabelExpandedHull = MathHelpers.Max4(
                    isInUnavoidableCollisionWithTailCenter
                        ? double.PositiveInfinity : double.NegativeInfinity,
                    clampedTailToLabelInfiniteFinishTime,
                    anchorExpandedCombined.IsEmpty ? double.NegativeInfinity : anchorExpandedCombined.B,
                    tailCombined.IsEmpty ? double.NegativeInfinity : tailCombined.B);
                return new HalfOpenInterval(clampedTailToLabelFinishTime, clampedFiniteFinishTimeLabelExpandedHull);
            }

            /// <summary>
            /// Removes intervalToBlock from a sorted free list and returns the measure removed.
            /// Negative ends are clamped to 0 because distances start at the point. Example: [0,
            /// 10), [20, 30), [40, ∞) blocked by [5, 45) becomes [0, 5), [45, ∞), returning the
            /// measures of [5, 10), [20, 30) and [40, 45).
            /// </summary>
            private double blockInterval(List<HalfOpenInterval> intervals, HalfOpenInterval intervalToBlock)
            {
                double insertA = Math.Max(0.0, intervalToBlock.A);
                double insertB = Math.Max(0.0, intervalToBlock.B);
                if (insertB <= insertA || intervals.Count == 0)
                {
                    return 0.0;
                }

                // −1 means the block lies entirely past the last free interval.
                int containingIdx = intervals.FindIndex(i => i.B > insertA);
                if (containingIdx == -1)
                {
                    return 0.0;
                }

                // Common case: Interval is fully contained in affected intervals.
                var containingInterval = intervals[containingIdx];
                // Contains compares with the unclamped block, so a block starting below 0 takes
                // the general path even when it fits. Left is empty only when nothing survives, in
                // which case the interval is dropped. Otherwise Left replaces it and a surviving
                // Right is inserted after it, which keeps the list sorted.
                if (containingInterval.Contains(intervalToBlock))
                {
                    var (left, right) = containingInterval.Remove(intervalToBlock);
                    if (left.IsEmpty)
                    {
                        intervals.RemoveAt(containingIdx);
                    }
                    else
                    {
                        intervals[containingIdx] = left;
                        if (!right.IsEmpty)
                        {
                            intervals.Insert(containingIdx + 1, right);
                        }
                    }

                    // The whole block was free, so its own measure is the amount removed.
                    return this.measureFreeSpace(intervalToBlock);
                }

                // Uncommon case: Interval spans multiple interval ranges, but maybe not far enough spanned to
                // remove the insertion interval's spanned ranges completely.
                int containingIdxEnd = intervals.FindLastIndex(i => i.A < insertB);

                // The last interval starting before the block's end. If it comes before
                // containingIdx, the block falls in a gap between free intervals and nothing
                // changes.
                if (containingIdxEnd < containingIdx)
                {
                    return 0.0;
                }

                var containingIntervalEnd = intervals[containingIdxEnd];

                double space = 0.0;
                // Counts only the overlaps with the first and last touched intervals, once when
                // they are the same interval.
                space += this.measureFreeSpace(containingInterval.IntersectWith(intervalToBlock));
                if (containingIdx != containingIdxEnd)
                {
                    space += this.measureFreeSpace(containingIntervalEnd.IntersectWith(intervalToBlock));
                }

                // The first touched interval can keep only a piece left of the block, and the last
                // only a piece right of it. Remove returns such one-sided pieces in Left, so the
                // Right halves are not needed.
                var (containingLeft, containingRight) = containingInterval.Remove(intervalToBlock);
                var (containingEndLeft, containingEndRight) = containingIntervalEnd.Remove(intervalToBlock);

                // The slots are overwritten before the loop, so an emptied first or last slot
                // measures 0 there and is not counted twice.
                intervals[containingIdx] = containingLeft;
                intervals[containingIdxEnd] = containingEndLeft;
                // Drops every interval strictly between the first and last, plus either end that
                // was emptied. The count is 0 when they coincide and keep a piece.
                int removeFromIdx = containingLeft.IsEmpty ? containingIdx : containingIdx + 1;
                int removeToIdx = containingEndLeft.IsEmpty ? containingIdxEnd : containingIdxEnd - 1;
                int removeCount = Math.Max(0, removeToIdx - removeFromIdx + 1);

                for (int idx = removeFromIdx; idx < removeFromIdx + removeCount; idx++)
                {
                    space += this.measureFreeSpace(intervals[idx]);
                }
                intervals.RemoveRange(removeFromIdx, removeCount);

                return space;
            }

            /// <summary>
            /// Same list update as blockInterval without any measuring, used for the crossover
            /// lists, whose free space is not tracked.
            /// </summary>
            private void blockIntervalNoMeasure(List<HalfOpenInterval> intervals, HalfOpenInterval intervalToBlock)
            {
                double insertA = Math.Max(0.0, intervalToBlock.A);
                double insertB = Math.Max(0.0, intervalToBlock.B);
                if (insertB <= insertA || intervals.Count == 0)
                {
                    return;
                }

                int containingIdx = intervals.FindIndex(i => i.B > insertA);
                if (containingIdx == -1)
                {
                    return;
                }

                // Common case: Interval is fully contained in affected intervals.
                var containingInterval = intervals[containingIdx];
                if (containingInterval.Contains(intervalToBlock))
                {
                    var (left, right) = containingInterval.Remove(intervalToBlock);
                    if (left.IsEmpty)
                    {
                        intervals.RemoveAt(containingIdx);
                    }
                    else
                    {
                        intervals[containingIdx] = left;
                        if (!right.IsEmpty)
                        {
                            intervals.Insert(containingIdx + 1, right);
                        }
                    }

                    return;
                }

                // Uncommon case: Interval spans multiple interval ranges, but maybe not far enough spanned to
                // remove the insertion interval's spanned ranges completely.
                int containingIdxEnd = intervals.FindLastIndex(i => i.A < insertB);

                if (containingIdxEnd < containingIdx)
                {
                    return;
                }

                var containingIntervalEnd = intervals[containingIdxEnd];

                var (containingLeft, containingRight) = containingInterval.Remove(intervalToBlock);
                var (containingEndLeft, containingEndRight) = containingIntervalEnd.Remove(intervalToBlock);

                intervals[containingIdx] = containingLeft;
                intervals[containingIdxEnd] = containingEndLeft;
                int removeFromIdx = containingLeft.IsEmpty ? containingIdx : containingIdx + 1;
                int removeToIdx = containingEndLeft.IsEmpty ? containingIdxEnd : containingIdxEnd - 1;
                int removeCount = Math.Max(0, removeToIdx - removeFromIdx + 1);
                intervals.RemoveRange(removeFromIdx, removeCount);
            }

            /// <summary>
            /// Computes what blockInterval would return without changing the list.
            /// </summary>
            private double previewBlockInterval(List<HalfOpenInterval> intervals, HalfOpenInterval intervalToBlock)
            {
                double insertA = Math.Max(0.0, intervalToBlock.A);
                double insertB = Math.Max(0.0, intervalToBlock.B);
                if (insertB <= insertA || intervals.Count == 0)
                {
                    return 0.0;
                }

                int containingIdx = intervals.FindIndex(i => i.B > insertA);
                if (containingIdx == -1)
                {
                    return 0.0;
                }

                // Common case: Interval is fully contained in affected intervals.
                var containingInterval = intervals[containingIdx];
                if (containingInterval.Contains(intervalToBlock))
                {
                    return this.measureFreeSpace(intervalToBlock);
                }

                // Uncommon case: Interval spans multiple interval ranges, but maybe not far enough spanned to
                // remove the insertion interval's spanned ranges completely.
                int containingIdxEnd = intervals.FindLastIndex(i => i.A < insertB);

                if (containingIdxEnd < containingIdx)
                {
                    return 0.0;
                }

                var containingIntervalEnd = intervals[containingIdxEnd];

                double space = 0.0;
                space += this.measureFreeSpace(containingInterval.IntersectWith(intervalToBlock));
                if (containingIdx != containingIdxEnd)
                {
                    space += this.measureFreeSpace(containingIntervalEnd.IntersectWith(intervalToBlock));
                }

                var (containingLeft, containingRight) = containingInterval.Remove(intervalToBlock);
                var (containingEndLeft, containingEndRight) = containingIntervalEnd.Remove(intervalToBlock);

                int removeFromIdx = containingLeft.IsEmpty ? containingIdx : containingIdx + 1;
                int removeToIdx = containingEndLeft.IsEmpty ? containingIdxEnd : containingIdxEnd - 1;
                int removeCount = Math.Max(0, removeToIdx - removeFromIdx + 1);

                for (int idx = removeFromIdx; idx < removeFromIdx + removeCount; idx++)
                {
                    // The first and last slots are not overwritten here, so they are skipped
                    // explicitly; their overlaps were already counted above.
                    if (idx != containingIdx && idx != containingIdxEnd)
                    {
                        space += this.measureFreeSpace(intervals[idx]);
                    }
                }

                return space;
            }

            /// <summary>
            /// Integral of 1000·β·e^(−βt) over [A, B), which equals 1000·(e^(−βA) − e^(−βB)). With
            /// β = 0.001, [0, 100) measures about 95.2 and [1000, 1100) about 35.0. An empty (0, 0)
            /// interval measures 0, and [0, ∞) measures 1000.
            /// </summary>
            private double measureFreeSpace(HalfOpenInterval interval)
            {
                // Space near the point is weighted more heavily than space far from it.
                return -1000.0 * (Math.Exp(-β * interval.B) - Math.Exp(-β * interval.A));
            }
        }

        /// <summary>
        /// Axis-aligned box. Top means the smaller Y, matching WPF coordinates where Y grows
        /// downward. Expand and Translate return new boxes.
        /// </summary>
        private struct AABB
        {
            public readonly double MinX;

            public readonly double MaxX;

            public readonly double MinY;

            public readonly double MaxY;

            public AABB(double minX, double maxX, double minY, double maxY)
            {
                this.MinX = minX;
                this.MaxX = maxX;
                this.MinY = minY;
                this.MaxY = maxY;
            }

            /// <summary>
            /// Square of side 2·radius centered on the point, so points collide as squares in box
            /// tests.
            /// </summary>
            public AABB(Point center, double radius)
            {
                this.MinX = center.X - radius;
                this.MaxX = center.X + radius;
                this.MinY = center.Y - radius;
                this.MaxY = center.Y + radius;
            }

            public Point TopLeft => new Point(this.MinX, this.MinY);

            public Point TopRight => new Point(this.MaxX, this.MinY);

            public Point BottomLeft => new Point(this.MinX, this.MaxY);

            public Point BottomRight => new Point(this.MaxX, this.MaxY);

            public AABB Expand(double amount)
            {
                return new AABB(
                    this.MinX - amount, this.MaxX + amount, this.MinY - amount, this.MaxY + amount);
            }

            public AABB Translate(Vector v)
            {
                return new AABB(this.MinX + v.X, this.MaxX + v.X, this.MinY + v.Y, this.MaxY + v.Y);
            }
        }

        /// <summary>
        /// A candidate or chosen label: its anchor with that point's square, the label center with
        /// the placed box, and the two tail base corners across the ray at the center. The base
        /// corners and Anchor outline the tail wedge.
        /// </summary>
        private class PlacedLabel
        {
            public readonly Point Anchor;

            public readonly AABB AnchorBox;

            public readonly Point Center;

            public readonly AABB CenterBox;

            public readonly Point TailBase1;

            public readonly Point TailBase2;

            public PlacedLabel(Point anchor, AABB anchorBox, Point center, AABB centerBox, Point tailBase1,
                Point tailBase2)
            {
                this.Anchor = anchor;
                this.AnchorBox = anchorBox;
                this.Center = center;
                this.CenterBox = centerBox;
                this.TailBase1 = tailBase1;
                this.TailBase2 = tailBase2;
            }
        }
    }
}
