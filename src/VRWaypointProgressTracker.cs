/*
 * Keeps a distance along a VRWaypointCircuit for an AI or network-driven car and moves a target
 * Transform ahead of it for the car controller to chase. SetCircuit must be called before Update
 * runs for these players, since nothing else here assigns the circuit. Start creates the target
 * for network players and gives it to VRCarAIControl. Once the race is running, Update estimates
 * speed, places the target a fixed distance ahead and sets its rotation using a look-ahead that
 * grows with speed. It then advances the progress distance as the car passes the progress point,
 * and human players are skipped.
 */
using UnityEngine;

public class VRWaypointProgressTracker : MonoBehaviour
{
    VRWaypointCircuit circuit;
    public Transform target;
    float progressDistance;
    Vector3 lastPosition;
    float speed;
    [SerializeField]
    private float lookAheadForTargetOffset = 5;
    [SerializeField]
    private float lookAheadForSpeedOffset = 10;
    [SerializeField]
    private float lookAheadForSpeedFactor = .2f;
    
    public void SetCircuit(VRWaypointCircuit path)
    {
        circuit = path;
    }

    public VRWaypointCircuit.RoutePoint targetPoint { get; private set; }
    public VRWaypointCircuit.RoutePoint speedPoint { get; private set; }
    public VRWaypointCircuit.RoutePoint progressPoint { get; private set; }

    void Start()
    {
        // A target is generated only for network players without one; AI players use the
        // serialized target.
        if (GetComponent<Player>().GetPlayerType() == Player.PlayerType.Network || GetComponent<Player>().GetPlayerType() == Player.PlayerType.Network_Debug)
        {
            if (target == null)
            {
                target = new GameObject(name + " Waypoint Target").transform;
                target.transform.parent = gameObject.transform;
                GetComponent<VRCarAIControl>().SetTarget(target);
            }
        }

        if(PlayerManager.Instance == null)
        {
            return;
        }
        // Reset runs only when the AI manager has a circuit, and it only zeroes the progress
        // distance.
        if(PlayerManager.Instance.GetAIManager().AI.WayPointCircuit == null)
        {
            return;
        }

        Reset();    // reset the object to start from the first waypoint
    }

    public void Reset()
    {
        progressDistance = 0;
    }

    public VRWaypointCircuit.RoutePoint GetCurrentPositionOnSpline()
    {
        return circuit.GetRoutePoint(progressDistance);
    }

    void Update()
    {
        if (GetComponent<Player>() && GetComponent<Player>().GetPlayerType() == Player.PlayerType.Human)
        {
            return;
        }

        if (!Gameplay.Instance || !Gameplay.Instance.RaceStarted() || !GetComponent<Player>().GridTimerIsGo() || GetComponent<Player>().PlayerFinishState == Player.PlayerFinishedState.InResults)
        {
            return;
        }

        if(GameTime.Instance.DeltaTime() > 0.0f)
        {
            // Distance moved divided by frame time gives the current speed, smoothed with a factor
            // of dt; moving 0.5 units in 0.02 s reads as 25, and speed moves 2% toward it.
            speed = Mathf.Lerp(speed, (lastPosition - transform.position).magnitude / GameTime.Instance.DeltaTime(), GameTime.Instance.DeltaTime());
        }

        // AI players always follow the route here, and network players only once they have a
        // finish state; unfinished network players take the branch below.
        if (GetComponent<Player>().GetPlayerType() == Player.PlayerType.AI ||
            (GetComponent<Player>().GetPlayerType() == Player.PlayerType.Network && GetComponent<Player>().PlayerFinishState != Player.PlayerFinishedState.None))
        {
            Vector3 pos = circuit.GetRoutePoint(progressDistance + lookAheadForTargetOffset).position;

            target.position = pos;

            // With speed 20 the rotation looks ahead 10 + 0.2 * 20 = 14 units, while the position
            // uses only 5.
            target.rotation = Quaternion.LookRotation(circuit.GetRoutePoint(progressDistance + lookAheadForSpeedOffset + (lookAheadForSpeedFactor * speed)).direction);

            progressPoint = circuit.GetRoutePoint(progressDistance);
            Vector3 progressDelta = progressPoint.position - transform.position;
            // A negative dot means the progress point is behind the car along the route, so
            // progress moves forward by half the gap; it closes in over several frames and never
            // moves backward.
            if (Vector3.Dot(progressDelta, progressPoint.direction) < 0)
            {
                progressDistance += progressDelta.magnitude * 0.5f;
            }
        }
        else if(GetComponent<Player>().GetPlayerType() == Player.PlayerType.Network || GetComponent<Player>().GetPlayerType() == Player.PlayerType.Network_Debug)
        { 
            // Network players are not steered while the game is in the front end.
            if ( GameEntry.Instance != null && GameEntry.Instance.GetCurrentState() == GameEntry.GameState.Frontend)
            {
                return;
            }

            Vector3 pos = circuit.GetRoutePoint(progressDistance + lookAheadForTargetOffset).position;

            target.position = pos;

            target.rotation = Quaternion.LookRotation(circuit.GetRoutePoint(progressDistance + lookAheadForSpeedOffset + (lookAheadForSpeedFactor * speed)).direction);

            progressPoint = circuit.GetRoutePoint(progressDistance);
            Vector3 progressDelta = progressPoint.position - transform.position;
            if (Vector3.Dot(progressDelta, progressPoint.direction) < 0)
            {
                progressDistance += progressDelta.magnitude * 0.5f;
            }
        }

        // Stored only on frames that reach here, for the next speed estimate.
        lastPosition = transform.position;
    }

    void OnDrawGizmos()
    {
        if (circuit == null || target == null)
            return;
        // While playing, a green line joins the car to its target, a sphere marks the progress
        // point and a yellow line shows the target's forward axis.
        if (Application.isPlaying)
        {
            Gizmos.color = Color.green;
            Gizmos.DrawLine(transform.position, target.position);

            Gizmos.DrawWireSphere(circuit.GetRoutePosition(progressDistance), 1);


            Gizmos.color = Color.yellow;
            Gizmos.DrawLine(target.position, target.position + target.forward);
        }
    }
}
