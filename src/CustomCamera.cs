/*
 * Holds a camera and a Cinemachine virtual camera set in the inspector; Awake does nothing.
 */
using Cinemachine;
using UnityEngine;
using UnityEngine.Events;

public class CustomCamera : MonoBehaviour
{
    public Camera cam;
    public CinemachineVirtualCamera cmCam;

    private void Awake()
    {
    }
}
