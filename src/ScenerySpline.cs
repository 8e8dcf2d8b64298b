/*
 * Moves a scenery object around a closed loop through the Waypoints transforms. Awake caches
 * waypoint positions and running distances, and GetRoutePosition turns a distance along the loop
 * into a point on a Catmull-Rom curve through them. Each frame Update advances a progress
 * distance, aims at a point ahead of it and eases the object toward that point, then faces it
 * along the motion or spins it. Gizmo drawing rebuilds the cache so edited waypoints show in the
 * editor.
 */
using System;
using UnityEngine;


public class ScenerySpline : MonoBehaviour
{
    [SerializeField] private GameObject SceneryObject;
    [SerializeField] private float ObjectSpeed;
    [SerializeField] private bool RotateWithDirection;
    [SerializeField] private RotationData RotationConfig;

    [Serializable]
    public struct RotationData
    {
        [SerializeField] public bool RotateOnAxis_X;
        [SerializeField] public bool RotateOnAxis_Y;
        [SerializeField] public bool RotateOnAxis_Z;
        [SerializeField] public float SpeedOfRotation;
    }
    
    [Serializable]
    public class ScenerySplinePointList
    {
        public ScenerySpline circuit;
        public Transform[] items = new Transform[0];
    }

    public float Length { get; private set; }
    public ScenerySplinePointList waypointList = new ScenerySplinePointList();                            
    public Transform[] Waypoints
    {
        get { return waypointList.items; }
    }

    private int numPoints;

    /// <summary>
    /// points and distances hold one more entry than Waypoints: the extra slot repeats waypoint 0
    /// at the full loop length, which closes the circuit.
    /// </summary>
    private Vector3[] points;                            
    private float[] distances;

    private float editorVisualisationSubsteps = 100;             
    private float lookAheadForTargetFactor = 0.1f;               
    private float lookAheadForTargetOffset = 5;                  
    private float TargetMult = 8;
    

    private void Awake()
    {
        // The cache is built only with two or more waypoints, and GetRoutePosition reads it, so
        // Update needs at least two.
        if (Waypoints.Length > 1)
        {
            CachePositionsAndDistances();
        }
        numPoints = Waypoints.Length;
    }

    private void Start()
    {
        m_start = false;
        
        progressDistance = 0;
        lastPosition = Waypoints[0].transform.position;
        
        if (SceneryObject != null)
        {
            SceneryObject.transform.position = Waypoints[0].transform.position;
        }
    }

    /// <summary>
    /// Scratch values overwritten by every GetRoutePosition call; they hold the indices, parameter
    /// and control points of the latest lookup.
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

    private Vector3 targetPosition;

    private float progressDistance;    
    private Vector3 lastPosition;

    private float speed;
    private bool m_start;
    private float m_distanceToTarget;

    private void Update()
    {
        if (SceneryObject != null)
        {
            Vector3 distance = targetPosition - SceneryObject.transform.position; 
            m_distanceToTarget = distance.sqrMagnitude;

            if (GameTime.Instance.DeltaTime() > 0)
            {
                // A smoothed estimate of the object's real speed, from its movement since the last
                // frame, blended in by a factor of the frame time.
                speed = Mathf.Lerp(speed,
                    (lastPosition - SceneryObject.transform.position).magnitude/GameTime.Instance.DeltaTime(),
                    GameTime.Instance.DeltaTime());
            }
            lastPosition = SceneryObject.transform.position;

            // The target runs 5 units plus a tenth of the measured speed ahead of
            // progressDistance, so at speed 20 it sits 7 units ahead.
            Vector3 targetPos =
                GetRoutePoint(progressDistance + lookAheadForTargetOffset + lookAheadForTargetFactor*speed).position;
            targetPosition = targetPos;

            if (!m_start)
            {
                m_start = true;
                SceneryObject.transform.position = Waypoints[0].transform.position;
            }
            else if (m_distanceToTarget > 16.0f)
            {
                // Moves only once more than 4 units from the target (squared distance 16), closing
                // ObjectSpeed * deltaTime of the gap.
                SceneryObject.transform.position = Vector3.Lerp(SceneryObject.transform.position, targetPosition, ObjectSpeed*Time.deltaTime);
            }

            if (RotateWithDirection)
            {
                if (distance.normalized.sqrMagnitude > 0)
                {
                    SceneryObject.transform.rotation = Quaternion.LookRotation(distance.normalized);
                }
            }
            else
            {
                //  Rotate by rotation speed
                if (RotationConfig.SpeedOfRotation != 0)
                {
                    Quaternion rotation = Quaternion.AngleAxis(RotationConfig.SpeedOfRotation * GameTime.Instance.DeltaTime(),
                                                                new Vector3(RotationConfig.RotateOnAxis_X ? 1.0f : 0.0f, 
                                                                            RotationConfig.RotateOnAxis_Y ? 1.0f : 0.0f,
                                                                            RotationConfig.RotateOnAxis_Z ? 1.0f : 0.0f));
                    SceneryObject.transform.rotation *= rotation;
                }
            }
        }

        // Using the previous target gap, with ObjectSpeed 2 the base is 16: more than 10 units
        // behind halves it to 8, between 2 and 10 doubles it to 32, and 2 or less keeps 16.
        float objectSpeed = ObjectSpeed * TargetMult;

        if (m_distanceToTarget > 100)
        {
            objectSpeed *= 0.5f;
        }
        else if (m_distanceToTarget > 4)
        {
            objectSpeed *= 2.0f;
        }

        progressDistance += objectSpeed * Time.deltaTime;
    }



    public SceneryRoutePoint targetPoint { get; private set; }
    public SceneryRoutePoint speedPoint { get; private set; }
    public SceneryRoutePoint progressPoint { get; private set; }

    /// <summary>
    /// Direction is the normalised step from the point at dist to the point 0.1 further on.
    /// </summary>
    public SceneryRoutePoint GetRoutePoint(float dist)
    {
        Vector3 position1 = GetRoutePosition(dist);
        Vector3 position2 = GetRoutePosition(dist + 0.1f);
        Vector3 delta = position2 - position1;
        return new SceneryRoutePoint(position1, delta.normalized);
    }


    public Vector3 GetRoutePosition(float dist)
    {
        int point = 0;

        if (Length == 0)
        {
            Length = distances[distances.Length - 1];
        }

        dist = Mathf.Repeat(dist, Length);

        // Stops at the first cached distance at or past dist, at the latest at the closing slot.
        // Example: distances 0, 10, 25, 40 and dist 15 stop at point 2.
        while (distances[point] < dist)
        {
            ++point;
        }

        // In the example p1n = 1 and p2n = 2 give i = (15 - 10) / (25 - 10) = 0.333, with p0n = 0
        // and p3n = 3 % 3 = 0 wrapping round.
        p1n = ((point - 1) + numPoints)%numPoints;
        p2n = point;

        // Find the interpolation parameter   
        i = Mathf.InverseLerp(distances[p1n], distances[p2n], dist);

        // Smooth ith interpolation  
        p0n = ((point - 2) + numPoints)%numPoints;
        p3n = (point + 1)%numPoints;
        p2n = p2n%numPoints;

        P0 = points[p0n];
        P1 = points[p1n];
        P2 = points[p2n];
        P3 = points[p3n];

        return CatmullRom(P0, P1, P2, P3, i);
    }



    public Vector3 GetRoutePositionByIndex(float distance, int pathIndex)
    {
        Vector3 position1 = GetRoutePosition(distance);
        Vector3 position2 = GetRoutePosition(distance + 0.2f);
        (position1 - position2).Normalize();
        return position1;
    }



    public struct SceneryRoutePoint
    {
        public Vector3 position;
        public Vector3 direction;

        public SceneryRoutePoint(Vector3 position, Vector3 direction)
        {
            this.position = position;
            this.direction = direction;
        }
    }


    //Catmull Rom
    private Vector3 CatmullRom(Vector3 _P0, Vector3 _P1, Vector3 _P2, Vector3 _P3, float _i)
    {
        // Uniform Catmull-Rom: i = 0 gives P1 and i = 1 gives P2, while P0 and P3 shape the curve
        // between them.
        return 0.5f*
               ((2*_P1) + (-_P0 + _P2)*_i + (2*_P0 - 5*_P1 + 4*_P2 - _P3)*_i*_i + (-_P0 + 3*_P1 - 3*_P2 + _P3)*_i*_i*_i);
    }

    private void CachePositionsAndDistances()
    {
        points = new Vector3[Waypoints.Length + 1];  
        distances = new float[Waypoints.Length + 1];

        float accumulateDistance = 0;
        // Indices wrap, so waypoints 10, 15 and 15 apart give distances 0, 10, 25 and 40, the last
        // being the full loop.
        for (int i = 0; i < points.Length; ++i)
        {
            var t1 = Waypoints[(i)%Waypoints.Length];
            var t2 = Waypoints[(i + 1)%Waypoints.Length];
            if (t1 != null && t2 != null)
            {
                Vector3 p1 = t1.position;
                Vector3 p2 = t2.position;
                points[i] = Waypoints[i%Waypoints.Length].position;
                distances[i] = accumulateDistance;
                accumulateDistance += (p1 - p2).magnitude;
            }
        }
    }


    private void OnDrawGizmos()
    {
        DrawGizmos(false);
    }


    private void OnDrawGizmosSelected()
    {
        DrawGizmos(true);
    }


    private void DrawGizmos(bool selected)
    {
        waypointList.circuit = this;
        Gizmos.DrawSphere(targetPosition, 1.0f);
        if (Waypoints.Length > 1)
        {
            numPoints = Waypoints.Length;

            CachePositionsAndDistances();
            Length = distances[distances.Length - 1];

            Gizmos.color = Color.magenta;
            Vector3 prev = Waypoints[0].position;
            // Samples 100 steps of Length / 100, each offset by one unit, then closes the line
            // back to waypoint 0.
            for (float dist = 0; dist < Length; dist += Length/editorVisualisationSubsteps)
            {
                Vector3 next = GetRoutePosition(dist + 1);
                Gizmos.DrawLine(prev, next);
                prev = next;
            }
            Gizmos.DrawLine(prev, Waypoints[0].position);
        }
    }
}
