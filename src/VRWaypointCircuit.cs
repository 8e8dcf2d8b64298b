/*
 * Describes a closed loop through an ordered list of waypoint Transforms and answers queries about
 * points on it. Awake caches each waypoint position with its cumulative distance from the first
 * waypoint, and adds one extra entry that closes the loop. GetRoutePosition and GetRoutePoint take
 * a distance in world units and read those caches, using Catmull-Rom or straight interpolation.
 * Other methods take a fractional waypoint index, where the integer part picks the segment and the
 * fraction the point within it, and ConvertWaypointDistanceToDistances turns such an index into a
 * cached distance. Three lateral offsets describe parallel lanes, and editor gizmos rebuild the
 * caches and draw each lane.
 */
using System;
using UnityEngine;

public class VRWaypointCircuit : MonoBehaviour
{
    [Serializable]
    public class WaypointList
    {
        public VRWaypointCircuit circuit;
        public Transform[] items = new Transform[0];
    }

    public WaypointList waypointList = new WaypointList();
    [SerializeField] bool smoothRoute = true;
    public float editorVisualisationSubsteps = 100f;
    /// <summary>
    /// Multiplied by PathDivision these give lane offsets of -8.4, 0 and 8.4 units from the centre
    /// line.
    /// </summary>
    public static float[] PathOffsets = new float[3] { -0.7f, 0f, 0.7f };
    private static float PathDivision = 12f;
    
    private int numPoints;
    private Vector3[] points;
    private float[] distances;
    /// <summary>
    /// These indices, the blend factor and the four control points are overwritten by every
    /// GetRoutePosition call.
    /// </summary>
    private int p0n;
    private int p1n;
    private int p2n;
    private int p3n;
    private float i;
    private Vector3 P0;
    private Vector3 P1;
    private Vector3 P2;
    private Vector3 P3;

    public float Length { get; private set; }
    public Transform[] Waypoints
    {
        get
        {
            return waypointList.items;
        }
    }
    private void Awake()
    {
        // The caches are built only with two or more waypoints, and the distance-based queries
        // read them.
        if (Waypoints.Length > 1)
        {
            CachePositionsAndDistances();
        }
        numPoints = Waypoints.Length;
    }

    public Vector3 GetPositionFromWayPoints(Vector3 waypoint1, Vector3 wayPoint2, float distance)
    {
        Vector3 v1 = wayPoint2 - waypoint1;
        // distance is a 0 to 1 fraction of the segment, not world units; values outside that range
        // extrapolate past the ends.
        v1 *= distance;
        return waypoint1 + v1;
    }

    public float ConvertWaypointDistanceToDistances(float waypointDistance)
    {
        // With 5 waypoints, -1.25 stays -1.25 after the modulo and becomes 3.75, so p1 = 3, f =
        // 0.75, and the result is three quarters of the way from distances[3] to distances[4].
        waypointDistance %= Waypoints.Length;

        if(waypointDistance < 0.0f)
        {
            waypointDistance = Waypoints.Length + waypointDistance;
        }

        int p1 = (int)waypointDistance % distances.Length;
        int p2 = (p1 + 1) % distances.Length;

        float f = waypointDistance - p1;

        float distance = distances[p2] - distances[p1];

        return distances[p1] + (distance * f);
    }

    public Vector3 GetPositionOnSpline(float distanceAlongSpline, float offsetX, float offsetDistance)
    {
        // The integer part of the fractional index picks the segment, wrapping at the waypoint
        // count.
        int p1 = (int)distanceAlongSpline % Waypoints.Length;
        int p2 = (p1 + 1) % Waypoints.Length;

        float f = distanceAlongSpline - (float)p1;

        Vector3 spline1Position = GetPositionFromWayPoints(Waypoints[p1].position, Waypoints[p2].position, f);

        // Negating offsetX moves a positive offset toward the waypoint's left.
        Vector3 d1 = Waypoints[p1].right * -offsetX;

        // The height is fixed at 5, so both samples lie on one horizontal plane.
        Vector3 newPoint1 = new Vector3(spline1Position.x, 5f, spline1Position.z);
        newPoint1 += d1;



        // A second sample 0.1 waypoints further on gives the local direction of travel, and
        // offsetDistance slides the first point along it.
        distanceAlongSpline += 0.1f;

        int p11 = (int)distanceAlongSpline % Waypoints.Length;
        int p21 = (p11 + 1) % Waypoints.Length;

        float f1 = distanceAlongSpline - (int)distanceAlongSpline;

        Vector3 spline2Position = GetPositionFromWayPoints(Waypoints[p11].position, Waypoints[p21].position, f1);

        Vector3 d2 = Waypoints[p11].right * -offsetX;

        Vector3 newPoint2 = new Vector3(spline2Position.x, 5f, spline2Position.z);
        newPoint2 += d2;



        Vector3 d = (newPoint2 - newPoint1).normalized;

        newPoint1 += (d * offsetDistance);

        return newPoint1;
    }

    public Vector3 GetClosestPointOnLineSegment(Vector3 A, Vector3 B, Vector3 P, ref float normalisedDistance)
    {
        Vector3 AP = P - A;       //Vector from A to P   
        Vector3 AB = B - A;       //Vector from A to B  

        // The squared length is all that is needed, because the dot product divided by it gives
        // the projection as a fraction of AB.
        float magnitudeAB = AB.sqrMagnitude;     //Magnitude of AB vector (it's length squared)     
        float ABAPproduct = Vector3.Dot(AP, AB);    //The DOT product of a_to_p and a_to_b     
        // For A (0,0,0), B (10,0,0) and P (4,3,0) the dot product is 40 and the squared length is
        // 100, so the fraction is 0.4 and the point returned is (4,0,0).
        float distance = ABAPproduct / magnitudeAB; //The normalized "distance" from a to your closest point  

        normalisedDistance = Mathf.Clamp(distance, 0.0f, 1.0f);

        if (distance < 0)     //Check if P projection is over vectorAB     
        {
            return A;
        }
        else if (distance > 1)
        {
            return B;
        }
        else
        {
            return A + AB * distance;
        }
    }

    /// <summary>
    /// Returns a fractional waypoint index for the segment nearest the position and sets the two
    /// waypoint indices through the refs; it reads waypoints through waypointList.circuit, which
    /// DrawGizmos sets to this object.
    /// </summary>
    public float GetClosestPointOnTrack(Vector3 position, ref int wayPoint1, ref int wayPoint2)
    {
        float retvalue = 0.0f;

        wayPoint1 = -1;
        wayPoint2 = -1;

        float closestDistance = float.PositiveInfinity;

        for(int i=0;i<waypointList.circuit.Waypoints.Length;i++)
        {
            float d = (waypointList.circuit.Waypoints[i].position - position).sqrMagnitude;

            if(d < closestDistance)
            {
                closestDistance = d;
                wayPoint1 = i;
            }
        }

        Vector3 directiontVWaypoint = (position - waypointList.circuit.Waypoints[wayPoint1].position);

        directiontVWaypoint.Normalize();

        Vector3 forward = waypointList.circuit.Waypoints[wayPoint1].forward;

        // A negative dot means the position lies behind the nearest waypoint along its forward
        // axis, so the segment runs from the previous waypoint to it, wrapping from 0 to the last
        // one.
        float dotProduct = Vector3.Dot(directiontVWaypoint, forward);

        if(dotProduct < 0.0f)
        {
            wayPoint2 = wayPoint1;
            wayPoint1 = wayPoint1 - 1;

            if(wayPoint1<0)
            {
                wayPoint1 = waypointList.circuit.Waypoints.Length - 1;
            }
        }
        else
        {
            wayPoint2 = wayPoint1 + 1;
            wayPoint2 = wayPoint2 % waypointList.circuit.Waypoints.Length;
        }

        GetClosestPointOnLineSegment(waypointList.circuit.Waypoints[wayPoint1].position, waypointList.circuit.Waypoints[wayPoint2].position, 
            position, ref retvalue);

        // With nearest waypoint 3 and the position behind it, the segment is 2 to 3, and a
        // projection of 0.6 gives 2.6.
        retvalue += wayPoint1;




        return retvalue;
    }


    public RoutePoint GetRoutePoint(float dist)
    {
        Vector3 point0 = GetRoutePosition(dist);
        Vector3 point1 = GetRoutePosition(dist + 0.1f);
        Vector3 dir = point1 - point0;
        return new RoutePoint(point0, dir.normalized);
    }

    public Vector3 GetRoutePosition(float dist)
    {
        int point = 0;

        // Length is the final cumulative distance, which is the full loop including the closing
        // segment.
        if (Length == 0)
        {
            Length = distances[distances.Length - 1];
        }

        // Wrapping keeps dist within [0, Length), so the search below stops inside the array
        // because its last entry equals Length.
        dist = Mathf.Repeat(dist, Length);

        // Finds the first cached entry whose cumulative distance is at least dist; at dist 0 it
        // stays on entry 0 and p1n wraps to the last waypoint, giving blend 1 and so waypoint 0.
        while (distances[point] < dist)
        {
            ++point;
        }

        // point can equal numPoints, the extra closing entry, which holds a copy of waypoint 0 and
        // so works in the straight branch without a modulo.
        p1n = ((point - 1) + numPoints) % numPoints;
        p2n = point;

        i = Mathf.InverseLerp(distances[p1n], distances[p2n], dist);

        if (smoothRoute)
        {
            // The neighbours on either side supply tangents; the curve passes through P1 at i = 0
            // and P2 at i = 1.
            p0n = ((point - 2) + numPoints) % numPoints;
            p3n = (point + 1) % numPoints;
            p2n = p2n % numPoints;

            P0 = points[p0n];
            P1 = points[p1n];
            P2 = points[p2n];
            P3 = points[p3n];

            return CatmullRom(P0, P1, P2, P3, i);
        }
        else
        {
            p1n = ((point - 1) + numPoints) % numPoints;
            p2n = point;

            return Vector3.Lerp(points[p1n], points[p2n], i);
        }
    }

    public Vector3 GetRoutePositionByIndex(float distance, int pathIndex, ref Vector3 direction)
    {
        // pathIndex must be 0, 1 or 2 to index PathOffsets.
        float Offset = PathOffsets[pathIndex] * PathDivision;
        Vector3 point0 = GetRoutePosition(distance + 0.0f);
        Vector3 point1 = GetRoutePosition(distance + 0.2f);

        // The direction runs from the point 0.2 units ahead back to the current point, opposite to
        // travel, and is returned through the ref as it is.
        direction = point0 - point1;
        direction.Normalize();

        point0 += (Vector3.Cross(direction, Vector3.up) * Offset);

        return point0;

    }

    public float GetDistanceFromCentre(int pathIndex)
    {
        // -1 means no lane and gives the centre line.
        if(pathIndex == -1)
        {
            return 0.0f;
        }

        float Offset = PathOffsets[pathIndex] * PathDivision;

        return Offset;
    }

    public int GetNumAIPaths()
    {
        return PathOffsets.Length;
    }

    private Vector3 CatmullRom(Vector3 _P0, Vector3 _P1, Vector3 _P2, Vector3 _P3, float _i)
    {
        // Uniform Catmull-Rom polynomial in i, with coefficients from the four control points.
        return 0.5f * (
            (2f * _P1) + (-_P0 + _P2) * _i
            + (2f * _P0 - 5f * _P1 + 4f * _P2 - _P3) * _i * _i
            + (-_P0 + 3f * _P1 - 3f * _P2 + _P3) * _i * _i * _i);
    }

    private void CachePositionsAndDistances()
    {
        // transfer the position of each point and distances between points to arrays for
        // speed of lookup at runtime
        points = new Vector3[Waypoints.Length + 1];
        distances = new float[Waypoints.Length + 1];

        float accumulateDistance = 0.0f;

        // Runs one more time than there are waypoints; with waypoints at (0,0,0), (10,0,0) and
        // (10,0,10) the distances are 0, 10, 20 and, for the entry that repeats waypoint 0, about
        // 34.14.
        for (int i = 0; i < points.Length; ++i)
        {
            var t1 = Waypoints[(i) % Waypoints.Length];

            var t2 = Waypoints[(i + 1) % Waypoints.Length];

            // If either waypoint is null, that entry keeps its default zero position and distance.
            if (t1 != null && t2 != null)
            {
                Vector3 p1 = t1.position;
                Vector3 p2 = t2.position;

                points[i] = Waypoints[i % Waypoints.Length].position;
                distances[i] = accumulateDistance;

                accumulateDistance += (p1 - p2).magnitude;
            }
        }
    }

    private void OnDrawGizmos()
    {
        DrawGizmos(false);

        Gizmos.color = Color.blue;

        // Draws a blue sphere at each waypoint and a line along its forward axis, the axis
        // GetClosestPointOnTrack tests against.
        foreach (var t in waypointList.items)
        {
            Gizmos.DrawWireSphere(t.position, 2.0f);
            
            Vector3 p1 = t.up * 2.0f;
            Vector3 p2 = (t.forward * 10.0f) + (t.up * 2.0f);

            Gizmos.DrawLine(t.position + p1, t.position + p2);
        }

    }

    private void OnDrawGizmosSelected()
    {
        DrawGizmos(true);
    }

    private void DrawGizmos(bool selected)
    {
        // Sets the reference that GetClosestPointOnTrack reads through.
        waypointList.circuit = this;

        for (int t = 0; t < PathOffsets.Length; ++t)
        {
            float Offset = PathOffsets[t] * PathDivision;

            if (Waypoints.Length > 1)
            {
                numPoints = Waypoints.Length;

                // The caches and Length are rebuilt on every draw, so moved waypoints show
                // straight away.
                CachePositionsAndDistances();

                Length = distances[distances.Length - 1];

                // The centre lane is drawn green and the offset lanes cyan.
                Gizmos.color = Offset == 0.0f ? Color.green : new Color((15.0f / 255.0f), (255.0f / 255.0f), (252.0f / 255.0f));

                Vector3 prev = Waypoints[0].position;
                if (smoothRoute)
                {
                    for (float dist = 0.0f; dist < Length; dist += Length / editorVisualisationSubsteps)
                    {
                        // Each segment is pushed sideways by the lane offset along the normal to
                        // its own direction, so the lanes follow the smoothed curve.
                        Vector3 point = GetRoutePosition(dist + 1);
                        Vector3 delta = point - prev;
                        delta.Normalize();
                        Vector3 normal = Vector3.Cross(delta, Vector3.up);
                        normal *= Offset;
                        Gizmos.DrawLine(prev + normal, point + normal);
                        prev = point;
                    }
                    // The closing line back to waypoint 0 is drawn without a lane offset.
                    Gizmos.DrawLine(prev, Waypoints[0].position);
                }
                else
                {
                    for (int n = 0; n < Waypoints.Length; ++n)
                    {
                        Vector3 point = Waypoints[(n + 1) % Waypoints.Length].position;
                        Vector3 delta = point - prev;
                        delta.Normalize();
                        Vector3 normal = Vector3.Cross(delta, Vector3.up);
                        normal *= Offset;
                        Gizmos.DrawLine(prev + normal, point + normal);
                        prev = point;
                    }
                }
            }
        }
    }

    public struct RoutePoint
    {
        public Vector3 position;
        public Vector3 direction;


        public RoutePoint(Vector3 position, Vector3 direction)
        {
            this.position = position;
            this.direction = direction;
        }
    }
}
