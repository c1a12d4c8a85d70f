// Stand-in for the camera QR asset's camera controller: the torch is a device, so this only keeps its state.
using UnityEngine;

public class DeviceCameraController : MonoBehaviour
{
    public bool torch;

    public void setTorch(bool on)
    {
        torch = on;
    }
}
