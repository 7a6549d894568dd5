/*
 * Tests axis-aligned boxes against a set of planes, as used for frustum culling. Evaluate returns
 * true unless the plane array is empty or the box lies wholly on the negative side of some plane.
 * The Bounds overload unpacks min and max and calls the vector overload. Initalizers only holds a
 * static path string that starts null.
 */
using UnityEngine;
using Unity.Collections;

public class Initalizers {
    public static string DataPath = null;
}

public static class BoundsTest  {

	public enum TestPlanesResults
	{
		Inside,     //Completely inside
		Intersect,  //Intersecting at least one plane
		Outside     //Completely outside
	};

    public static bool Evaluate( ref NativeArray<Plane> planes, Bounds b ) {

        // With no planes nothing counts as visible.
        if(planes.Length == 0) {
            return false;
        }

        //Check frustum
		if (TestPlanesAABBInternalFast (ref planes, ref b) == TestPlanesResults.Outside)
			return false; //Frustum culled
        return true;
    }

	public static TestPlanesResults TestPlanesAABBInternalFast(ref NativeArray<Plane> planes, ref Bounds bounds)
	{
		Vector3 boundsMin = bounds.min;
		Vector3 boundsMax = bounds.max;
		return TestPlanesAABBInternalFast (ref planes, ref boundsMin, ref boundsMax);
	}

	//Optimized bounds testing
	public static TestPlanesResults TestPlanesAABBInternalFast(ref NativeArray<Plane> planes, ref Vector3 boundsMin, ref Vector3 boundsMax, bool testIntersection = false)
	{
		Vector3 nVertex, pVertex;
		TestPlanesResults result = TestPlanesResults.Inside;
		for (int i = 0; i < planes.Length; ++i)
		{
			Vector3 n = planes [i].normal;
			float   d = planes [i].distance;
			if (n.x < 0f)
			{
				nVertex.x = boundsMin.x;
				pVertex.x = boundsMax.x;
			}
			else
			{
				nVertex.x = boundsMax.x;
				pVertex.x = boundsMin.x;
			}
			if (n.y < 0f)
			{
				nVertex.y = boundsMin.y;
				pVertex.y = boundsMax.y;
			}
			else
			{
				nVertex.y = boundsMax.y;
				pVertex.y = boundsMin.y;
			}
			if (n.z < 0f)
			{
				nVertex.z = boundsMin.z;
				pVertex.z = boundsMax.z;
			}
			else
			{
				nVertex.z = boundsMax.z;
				pVertex.z = boundsMin.z;
			}
			// nVertex is the box corner farthest along the normal, so if even it is behind the
			// plane the whole box is. Example: normal (1,0,0), distance -5, box x from 0 to 3
			// gives 3 - 5 = -2, so Outside.
			if ((n.x * nVertex.x + n.y * nVertex.y + n.z * nVertex.z + d) < 0)
				return TestPlanesResults.Outside;

			// The Bounds overload leaves this false, so it only ever gets Inside or Outside.
			if (testIntersection)
			{
				//Only needed if we want to test for intersection
				if ((n.x * pVertex.x + n.y * pVertex.y + n.z * pVertex.z + d) <= 0)
					result = TestPlanesResults.Intersect;
			}
		}
		return result;
	}

	/// <summary>
	/// Solves for the point shared by three planes; parallel normals make the dividing triple
	/// product zero and the result non-finite.
	/// </summary>
	static Vector3 Plane3Intersect(Plane p1, Plane p2, Plane p3)
	{
		return ((-p1.distance * Vector3.Cross(p2.normal, p3.normal)) +
				(-p2.distance * Vector3.Cross(p3.normal, p1.normal)) +
				(-p3.distance * Vector3.Cross(p1.normal, p2.normal))) /
			(Vector3.Dot(p1.normal, (Vector3.Cross(p2.normal, p3.normal))));
	}

}
