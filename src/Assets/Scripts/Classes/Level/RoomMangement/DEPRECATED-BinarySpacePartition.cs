/*
 * Finds walking routes through rectangular rooms taken from hidden sprite bounds. Each PathRoom
 * links itself with every room its rectangle overlaps or touches. PathSeeker.Seek picks the start
 * and goal rooms nearest to its position and to the target, then expands rooms greedily toward the
 * target. It turns the room chain into axis-aligned waypoints through the overlaps, then thins
 * them twice. Default rooms are open to every search; other types are open only to searches that
 * ask for them.
 */
using System.Linq;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Engine.TM
{
    public enum PathRoomType { Default, Story, Player }

    [RequireComponent(typeof (SpriteRenderer))]
    public class PathRoom : MonoBehaviour
    {
        /// <summary>
        /// Default rooms serve any search; Story and Player rooms serve only searches of that type.
        /// </summary>
        public PathRoomType type;
        private Rect _area;

        /// <summary>
        /// Filled in Start, with each link added in both directions.
        /// </summary>
        [HideInInspector]
        public HashSet<PathRoom> neighbours = new HashSet<PathRoom>();

        private void Awake()
        {
            // The area is taken while the sprite is still enabled; the sprite is then hidden so
            // rooms are invisible in play.
            _area = CalculateArea();
            GetComponent<SpriteRenderer>().enabled = false;
        }

        private void Start()
        {
            // Running in Start lets every room's Awake fill its _area first. Intersects uses
            // strict comparisons, so rooms that only share an edge also become neighbours. Both
            // rooms of a pair add the link, and the HashSet keeps it once.
            foreach (PathRoom room in FindObjectsOfType<PathRoom>())
            {
                if (room == this || !room.Intersects(_area))
                {
                    continue;
                }

                neighbours.Add(room);
                room.neighbours.Add(this);
            }
        }

        private Rect CalculateArea()
        {
            Bounds bounds = GetComponent<SpriteRenderer>().bounds;
            // A rectangle of the sprite's size centred on the transform position; position (4,2)
            // with size (2,2) gives x 3..5 and y 1..3.
            return new Rect((Vector2)transform.position - (Vector2)bounds.extents, bounds.size);
        }

        private bool Intersects(Rect other)
        {
            // Touching edges count as overlap: an xMin equal to other.xMax passes.
            if (_area.xMin > other.xMax || _area.xMax < other.xMin)
            {
                return false;
            }

            if (_area.yMin > other.yMax || _area.yMax < other.yMin)
            {
                return false;
            }

            return true;
        }

        private Rect Intersection(Rect other)
        {
            if (!Intersects(other))
            {
                // Callers must only pass rooms that touch or overlap.
                throw new System.ArgumentException("Cannot calculate intersection of rooms that don't intersect");
            }

            // Clips the two rectangles to each other: x ranges 0..4 and 3..6 give 3..4, and
            // touching rooms give a zero-width strip.
            float left = Mathf.Max(_area.xMin, other.xMin);
            float right = Mathf.Min(_area.xMax, other.xMax);
            float bottom = Mathf.Max(_area.yMin, other.yMin);
            float top = Mathf.Min(_area.yMax, other.yMax);

            return new Rect(left, bottom, right - left, top - bottom);
        }

        public float Distance(Vector2 point)
        {
            // Manhattan distance from the point to the rectangle, 0 anywhere inside or on it. With
            // x 0..2, y 0..2 and point (5,-1), dx is 3 and dy is 1, giving 4.
            float dx = 0f;
            if (point.x > _area.xMax)
            {
                dx = point.x - _area.xMax;
            }
            else if (point.x < _area.xMin)
            {
                dx = _area.xMin - point.x;
            }

            float dy = 0f;
            if (point.y > _area.yMax)
            {
                dy = point.y - _area.yMax;
            }
            else if (point.y < _area.yMin)
            {
                dy = _area.yMin - point.y;
            }

            return dx + dy;
        }

        /// <summary>
        /// Returns the room nearest to point, skipping inactive rooms and rooms of another
        /// non-Default type; returns null when none qualify. reference is used only on exact
        /// distance ties.
        /// </summary>
        public static PathRoom FindClosest(IEnumerable<PathRoom> rooms, Vector2 point, Vector2 reference, PathRoomType type = PathRoomType.Default)
        {
            PathRoom closest = null;
            float closestDistance = float.MaxValue;
            float closestReferenceDistance = float.MaxValue;

            foreach (PathRoom room in rooms)
            {
                if (room.type != PathRoomType.Default && room.type != type)
                {
                    continue;
                }

                if (!room.isActiveAndEnabled)
                {
                    continue;
                }

                float distance = room.Distance(point);
                if (distance < closestDistance)
                {
                    closest = room;
                    closestDistance = distance;
                }
                else if (distance == closestDistance)
                {
                    //on a tie prefer the room closer to the reference point
                    float referenceDistance = room.Distance(reference);
                    if (referenceDistance < closestReferenceDistance)
                    {
                        closest = room;
                        closestReferenceDistance = referenceDistance;
                    }
                }
            }

            return closest;
        }

        public static Vector2 NearestPoint(Vector2 arg, Rect rect)
        {
            // Clamps each coordinate into the rectangle; (5,1) against x 0..2, y 0..2 gives (2,1).
            float x = Mathf.Min(Mathf.Max(arg.x, rect.xMin), rect.xMax);
            float y = Mathf.Min(Mathf.Max(arg.y, rect.yMin), rect.yMax);
            return new Vector2(x, y);
        }

        public Vector2 NearestPoint(Vector2 arg)
        {
            return NearestPoint(arg, _area);
        }

        public Vector2 NearestPointInIntersection(Vector2 arg, PathRoom other)
        {
            // Throws through Intersection when the rooms do not touch.
            return NearestPoint(arg, Intersection(other._area));
        }
    }

    public class PathSeeker : MonoBehaviour
    {
        /// <summary>
        /// Records whether the last leg was vertical. It persists across calls, so successive
        /// corners alternate direction.
        /// </summary>
        private bool _vertical;

        /// <summary>
        /// Greedy search: each round expands the open room nearest to the target, adds unseen
        /// usable neighbours and records where each came from. It stops once the goal is open or
        /// nothing is left to expand.
        /// </summary>
        private Stack<PathRoom> Astar(Vector2 targetPos, PathRoomType type = PathRoomType.Default)
        {
            var open = new HashSet<PathRoom>();
            var cameFrom = new Dictionary<PathRoom, PathRoom>();

            Vector2 startPos = transform.position;
            PathRoom[] rooms = FindObjectsOfType<PathRoom>();
            PathRoom goal = PathRoom.FindClosest(rooms, targetPos, startPos, type);
            PathRoom start = PathRoom.FindClosest(rooms, startPos, targetPos, type);
            PathRoom current = null;

            // If start and goal are the same room, the loop never runs, current stays null and the
            // path holds only that room.
            open.Add(start);
            cameFrom[start] = null;

            while (open.Count > 0 && !open.Contains(goal))
            {
                current = PathRoom.FindClosest(open, targetPos, startPos, type);
                open.Remove(current);

                foreach (PathRoom neighbour in current.neighbours)
                {
                    if (!neighbour.isActiveAndEnabled)
                    {
                        continue;
                    }

                    if (neighbour.type != type && neighbour.type != PathRoomType.Default)
                    {
                        continue;
                    }

                    if (!cameFrom.ContainsKey(neighbour))
                    {
                        open.Add(neighbour);
                        cameFrom[neighbour] = current;
                    }
                }
            }

            var path = new Stack<PathRoom>();
            // No open rooms means the goal was never reached. An empty stack is returned, and
            // MakePath then walks straight toward the target.
            if (open.Count == 0)
            {
                return path;
            }

            // The goal goes in first and the chain back to start goes in last, so popping yields
            // start first and goal last.
            path.Push(goal);
            while (current != null && cameFrom.ContainsKey(current))
            {
                path.Push(current);
                current = cameFrom[current];
            }

            return path;
        }

        private void _QueueTurnMaybe(Queue<Vector2> queue, Vector2 s, Vector2 t)
        {
            // Equal points add nothing.
            if (s == t)
            {
                return;
            }

            // Points sharing x or y are joined by one leg, and its axis is recorded. Otherwise a
            // corner is added first: from (0,0) to (3,2) with _vertical true, the corner is (0,2),
            // and the flag flips so the next turn goes the other way.
            if (s.x == t.x || s.y == t.y)
            {
                queue.Enqueue(t);
                _vertical = s.x == t.x;
                return;
            }

            //alternate the direction of the corner
            queue.Enqueue(_vertical ? new Vector2(s.x, t.y) : new Vector2(t.x, s.y));
            queue.Enqueue(t);
            _vertical = !_vertical;
        }

        /// <summary>
        /// Turns the room stack into waypoints. It enters the first room at its nearest point and
        /// crosses into each next room at the overlap point nearest the current position. It then
        /// moves to the last room's point nearest the target, and finally to the target.
        /// </summary>
        public Queue<Vector2> MakePath(Stack<PathRoom> rooms, Vector2 targetPos)
        {
            var path = new Queue<Vector2>();
            Vector2 position = transform.position;

            // With no rooms, the path goes straight to the target with at most one corner.
            if (rooms.Count == 0)
            {
                _QueueTurnMaybe(path, position, targetPos);
                return path;
            }

            PathRoom room = rooms.Pop();
            Vector2 point = room.NearestPoint(position);
            _QueueTurnMaybe(path, position, point);
            position = point;

            while (rooms.Count > 0)
            {
                PathRoom nextRoom = rooms.Pop();
                // Throws through Intersection if consecutive rooms do not touch.
                point = room.NearestPointInIntersection(position, nextRoom);
                _QueueTurnMaybe(path, position, point);
                position = point;
                room = nextRoom;
            }

            point = room.NearestPoint(targetPos);
            _QueueTurnMaybe(path, position, point);
            _QueueTurnMaybe(path, point, targetPos);

            return path;
        }

        /// <summary>
        /// Removes points that share an x or y with the last kept anchor, keeping only the turns.
        /// It starts from the transform position and emits it as the first point. For example,
        /// anchor (0,0) with path (3,0), (5,0), (5,2) gives (0,0), (5,0), (5,2). Paths with fewer
        /// than two points are returned unchanged.
        /// </summary>
        public Queue<Vector2> OptimizePath(Queue<Vector2> path)
        {
            if (path.Count < 2)
            {
                return path;
            }

            var optimized = new Queue<Vector2>();
            Vector2 anchor = transform.position;
            Vector2 candidate = path.Dequeue();

            while (path.Count > 0)
            {
                Vector2 next = path.Dequeue();
                if (anchor.x == next.x || anchor.y == next.y)
                {
                    candidate = next;
                }
                else
                {
                    optimized.Enqueue(anchor);
                    anchor = candidate;
                    candidate = next;
                }
            }

            optimized.Enqueue(anchor);
            if (anchor != candidate)
            {
                optimized.Enqueue(candidate);
            }

            return AdditionalOptimization(optimized);
        }

        /// <summary>
        /// Drops each point that lies within 0.35 of the point after it; the final point is always
        /// kept. For example, (0,0), (0.2,0), (3,0) gives (0.2,0), (3,0).
        /// </summary>
        private Queue<Vector2> AdditionalOptimization(Queue<Vector2> path)
        {
            if (path.Count < 2)
            {
                return path;
            }

            float minDistance = 0.35f;
            var optimized = new Queue<Vector2>();
            Vector2 current = path.Dequeue();
            Vector2 next = Vector2.zero;

            while (path.Count > 0)
            {
                next = path.Dequeue();
                if (Vector2.Distance(current, next) > minDistance)
                {
                    optimized.Enqueue(current);
                }
                current = next;
            }

            optimized.Enqueue(next);
            return optimized;
        }

        /// <summary>
        /// Runs the full pipeline: room search, waypoint building, then both thinning passes.
        /// </summary>
        public Queue<Vector2> Seek(Vector2 targetPos, PathRoomType type = PathRoomType.Default)
        {
            return OptimizePath(MakePath(Astar(targetPos, type), targetPos));
        }
    }
}
