using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Orthographic camera that centres on and zooms to fit every interesting point of interest, or
/// only the winners once ZoomInOnWinners has found one.
/// </summary>
public class SlothCameraScript : MonoBehaviour
{
    private List<PointOfInterest> _zoomWinnersList;
    private bool _winnerZoomOn;
    [SerializeField]
    private float _mySmooth = 0.1f;

    [SerializeField]
    private float _myMaxZoom = 4.0f;

    [SerializeField]
    private float _myMinZoom = 50.0f;

    [SerializeField]
    private float _myZoomSpeed = 1.0f;

    [SerializeField]
    private float _myBoundingBoxPadding = 2.0f;

    public Camera _myCamera;

    private void Awake()
    {
        _zoomWinnersList = new List<PointOfInterest>();
        _myCamera = GetComponent<Camera>();
        // Zoom works through orthographicSize, which only affects orthographic cameras.
        _myCamera.orthographic = true;
    }

    private void LateUpdate()
    {
        // With no interesting points of interest the camera keeps its last position and size.
        if (PointOfInterest.ALL_POIS.Count > 0)
        {
            Rect boundingBox = GetBoundingBox();
            if (float.IsInfinity(boundingBox.width)) return;
            // z is fixed at -10 to keep the camera in front of the 2D plane. The lerp factor is
            // applied per frame, not scaled by time, so follow speed depends on frame rate.
            transform.position = Vector3.Lerp(transform.position,
                new Vector3(boundingBox.center.x, boundingBox.center.y, -10.0f), _mySmooth);
            _myCamera.orthographicSize = GetZoom(boundingBox);
        }
    }

    private Rect GetBoundingBox()
    {
        float xMin = float.PositiveInfinity;
        float xMax = float.NegativeInfinity;
        float yMin = float.PositiveInfinity;
        float yMax = float.NegativeInfinity;
        float padding = _myBoundingBoxPadding;

        List<PointOfInterest> checkPOIS = new List<PointOfInterest>();

        if (_winnerZoomOn)
        {
            checkPOIS = _zoomWinnersList;
            _mySmooth = 0.1f;
        }
        else
        {
            checkPOIS = PointOfInterest.ALL_POIS;
        }

        foreach (Vector3 rPOIPosition in from poi in checkPOIS
                                        where poi.IsInteresting
                                        select poi.transform.position)
        {
            xMin = Mathf.Min(xMin, rPOIPosition.x);
            xMax = Mathf.Max(xMax, rPOIPosition.x);
            yMin = Mathf.Min(yMin, rPOIPosition.y);
            yMax = Mathf.Max(yMax, rPOIPosition.y);
        }

        xMin -= padding;
        xMax += padding;
        yMin -= padding;
        yMax += padding;

        // In Unity the size of the camera is the radius of the circle circumscribing the camera
        return Rect.MinMaxRect(xMin, yMax, xMax, yMin);
    }

    /// <summary>
    /// Example: a box 16 wide and 6 tall at aspect 16:9 takes the width branch, giving 16 / 1.78 /
    /// 2 = 4.5.
    /// </summary>
    private float GetZoom(Rect aBoundingBox)
    {
        float zoom = _myCamera.orthographicSize;
        float smallestPossibleZoom = _myMaxZoom;
        float largestPossibleZoom = _myMinZoom;

        // We use the right corner of the rect because that is the corner in the upper right 
        // quadrant since x and y are signed.   
        Vector3 cornerPosition = new Vector3(
            aBoundingBox.x + aBoundingBox.width, 
            aBoundingBox.y, 
            0.0f);
        Vector3 cornerInCameraCoordinates = 
            _myCamera.WorldToViewportPoint(cornerPosition);

        // If x is greater than y then we need to zoom to accommodate based on width
        // because that means we have reached the edge of our view in the horizontal 
        // perspective. Similarly, if that were not true, then we would be accommodatinng
        // for the height.
        if (cornerInCameraCoordinates.x >= cornerInCameraCoordinates.y)
        {
            // we want half of the width (hence half of the zoom size -> the radius of cam)
            zoom = Mathf.Abs(aBoundingBox.width) / _myCamera.aspect / 2.0f;
        }
        else
        {
            zoom = Mathf.Abs(aBoundingBox.height) / 2.0f;
        }

        // Eases toward the target size, then clamps between _myMaxZoom (smallest size, 4) and
        // _myMinZoom (largest size, 50). The names are the inverse of the size range.
        return Mathf.Clamp(
            Mathf.Lerp(_myCamera.orthographicSize, zoom, Time.deltaTime * _myZoomSpeed),
            smallestPossibleZoom, largestPossibleZoom);
    }

    public void ZoomInOnWinners()
    {
        _zoomWinnersList.Clear();
        // Neither this padding nor _winnerZoomOn is reset anywhere in this class.
        _myBoundingBoxPadding = 1.0f;
        GameObject[] sloths = GameObject.FindGameObjectsWithTag("Player");
        foreach (GameObject sloth in sloths)
        {
            SlothController controller = sloth.GetComponent<SlothController>();
            if (controller != null && controller.spawned && controller.mySpawner.GetWinner())
            {
                PointOfInterest poi = sloth.GetComponent<PointOfInterest>();
                if (poi)
                {
                    _zoomWinnersList.Add(poi);
                    // Winner mode only switches on when at least one winner has a point of
                    // interest. With no winners the camera keeps framing everyone.
                    _winnerZoomOn = true;
                }
            }
        }
    }
}
