/*
 * Empty MonoBehaviour with only an empty constructor and no behaviour.
 */
using UnityEngine;

public class DrivingRecorder: MonoBehaviour
{
    // constructor
    public DrivingRecorder()
    {

    }
}
