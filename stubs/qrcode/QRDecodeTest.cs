// Stand-in for the camera QR asset's decoder: the camera is a device, so this only keeps whether it plays.
using UnityEngine;

public class QRDecodeTest : MonoBehaviour
{
    public bool playing;

    public void Play()
    {
        playing = true;
    }

    public void Stop()
    {
        playing = false;
    }
}
