/*
 * Parses "x,y,z" into a Vector3 with invariant culture, so the decimal separator is a dot; fewer
 * than three parts throws, and extra parts are ignored.
 */
using System.Globalization;
using UnityEngine;

public static class Vector3Helper
{
	public static Vector3 FromString( string value )
    {
        Vector3 result;
        result = new Vector3();

        string[] vectorValue = value.Split(',');
        result.x = float.Parse(vectorValue[0], CultureInfo.InvariantCulture);
        result.y = float.Parse(vectorValue[1], CultureInfo.InvariantCulture);
        result.z = float.Parse(vectorValue[2], CultureInfo.InvariantCulture);

        return result;
	}
}
