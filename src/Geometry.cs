/*
 * Static vector helpers: the closest point on a segment, ray–plane intersection for two plane
 * forms, and sphere overlap tests against a segment or a capsule that build on the closest-point
 * helper.
 */
using UnityEngine;

public class Geometry
{
    public static Vector3 ClosestPointOnLine(Vector3 point, Vector3 lineStart, Vector3 lineEnd)
    {
        Vector3 vLine = lineEnd - lineStart;
        Vector3 vPoint = point - lineStart;
        // t is the point's projection onto the line as a fraction of its length, clamped to 0..1
        // so the result stays on the segment. Point (2,1,0) on (0,0,0)-(4,0,0) gives t = 8/16 =
        // 0.5 and (2,0,0).
        float t = Mathf.Clamp01(Vector3.Dot(vPoint, vLine) / Vector3.Dot(vLine, vLine));
        Vector3 vPointOnLine = lineStart + t * vLine;
        return vPointOnLine;
    }

    public static bool PlaneRayIntersect(Ray ray, Vector3 planeNormal, float planeDistance, out Vector3 point)
    {
        // A zero dot product means the ray is parallel to the plane, so there is no single hit
        // point.
        if (Vector3.Dot(ray.direction, planeNormal) == 0f)
        {
            point = Vector3.zero;
            return false;
        }
        float hitTime = -(Vector3.Dot(ray.origin, planeNormal) + planeDistance) / Vector3.Dot(ray.direction, planeNormal);
        point = ray.origin + hitTime * ray.direction.normalized;
        return true;
    }

    public static bool PlaneRayIntersect(Ray ray, Vector3 planeNormal, Vector3 planePosition, out Vector3 point)
    {
        if (Vector3.Dot(ray.direction, planeNormal) == 0f)
        {
            point = Vector3.zero;
            return false;
        }
        // The plane offset here is -Dot(planePosition, planeNormal), which turns a point on the
        // plane into the distance form the other overload takes.
        float hitTime = -(Vector3.Dot(ray.origin, planeNormal) - Vector3.Dot(planePosition, planeNormal)) / Vector3.Dot(ray.direction, planeNormal);
        point = ray.origin + hitTime * ray.direction.normalized;
        return true;
    }

    public static bool SphereLineIntersectCheck(Vector3 center, float radius, Vector3 lineStart, Vector3 lineEnd)
    {
        Vector3 pointOnLine = ClosestPointOnLine(center, lineStart, lineEnd);
        return (Vector3.Dot((center - pointOnLine), (center - pointOnLine)) <= radius * radius);
    }

    public static bool SphereCapsuleIntersectCheck(Vector3 center, float radius, Vector3 capsuleStart, Vector3 capsuleEnd, float capsuleRadius)
    {
        Vector3 pointOnLine = ClosestPointOnLine(center, capsuleStart, capsuleEnd);
        // Squared distances are compared against the square of the summed radii, so no square root
        // is needed.
        return (Vector3.Dot((center - pointOnLine), (center - pointOnLine)) <= ((radius + capsuleRadius) * (radius + capsuleRadius)));
    }
}
