using UnityEngine;

public class MathHelpers {

	/// <summary>
	/// Reciprocals kept as constants so GetSineFast multiplies instead of dividing.
	/// </summary>
	private const float invPi = 1f/Mathf.PI;
	private const float invPi2 = 1f/(Mathf.PI*Mathf.PI);
	
	/// <summary>
	/// Returns radians. Atan2 takes (x, y), so the angle runs from +y toward +x, then shifts by a
	/// quarter turn: (1,0) gives 0 and (0,1) gives -PI/2.
	/// </summary>
	public static float GetYRotFromVec(Vector2 v1) {
		
		return Mathf.Atan2(v1.x, v1.y) - (0.5f * Mathf.PI);
	}
	
	
	
	// Easing equation function for an exponential (exp) easing in/out- 
	// accelerating from zero velocity, 
	// decelerating to zero velocity
	public static float EaseValueInOut(float time, float duration) {
		
		// Clamped so any time past duration returns exactly 1. The exponent is duration itself:
		// duration 2, time 1 gives 0.5.
		float normTime = Mathf.Min(time / duration, 1);
		
		float returnValue = normTime;
		normTime *= 2;
		
		if (normTime < 1) {
			returnValue = 0.5f * Mathf.Pow(normTime, duration);
		} else {
			returnValue = 1 - 0.5f * Mathf.Pow(2-normTime, duration);
		}
		
		return returnValue;
	}
	
	// Easing equation function for an exponential (exp) easing out- 
	// decelerating from zero velocity.
	public static float EaseValueOut(float time, float duration) {
		
		// duration 2, time 0.5: normTime 0.25, and its square root is 0.5.
		float normTime = Mathf.Min(time / duration, 1);
		
		return Mathf.Pow(normTime, 1.0f / duration);
	}
	
	
	// Easing equation function for an exponential (exp) easing in 
	// accelerating from zero velocity.
	public static float EaseValueIn(float time, float duration) {
		
		float normTime = Mathf.Min(time / duration, 1);
		
		float returnValue = normTime;
		normTime *= 2;
		
		if (normTime < 1) {
			returnValue = 0.5f * Mathf.Pow(normTime, duration);
		} else {
			// The second half is linear, rising from 0.5 at the midpoint to 1 at the end.
			returnValue = 1 - 0.5f * (2 - normTime);
		}
		
		return returnValue;
	}
	
	
	// Use when dealing with 3rd party functions that expect angles in seriously weird ranges.. eg: 285 - 75 degrees
	public static float ClampAngle(float angle) {
		
		if (angle > 180) {
			angle = 360 - angle;
		}
		
		if (angle < 0) {
			angle = 360 + angle;
		}
		
		return angle;
	}
	
	/// <summary>
	/// The first half is a mirrored bounce scaled into 0 to 0.5. The second half is a normal bounce
	/// scaled into 0.5 to 1.
	/// </summary>
	public static float BounceTimeInOut(float time) {

		if (time < 0.5f) {
			time *= 2;
			return (1 - BounceTime(1 - time)) * 0.5f;
		}

		return BounceTime(time*2 - 1) * 0.5f + 0.5f;		
		
	}

	/// <summary>
	/// Expects time in 0 to 1. Four parabolas with 121/16 = 7.5625 curvature. The first reaches 1
	/// at 4/11. Later bounces touch 1 at their ends and dip to 3/4, 15/16 and 63/64 at 6/11, 9/11
	/// and 21/22.
	/// </summary>
	public static float BounceTime(float time) {
		if (time < 4/11.0) {
			return (121 * time * time)/16.0f;
		} else if (time < 8/11.0) {
			time -= 6/11.0f;
			return (121/16.0f * time * time) + 3/4.0f;			
		} else if (time < 10/11.0) {		
			time -= 9/11.0f;
			return (121/16.0f * time * time) + 15/16.0f;		
		} else {
			time -= 21/22.0f;
			return (121/16.0f * time * time) + 63/64.0f;
		}
	}


	
	// 3D rotation

	public static Vector3 RotateX(Vector3 v, float angle) {
		
		Vector3 out_v = v;
		float sa = Mathf.Sin(angle);
		float ca = Mathf.Cos(angle);
		float yv = v.y;
		float zv = v.z;
		
		out_v.y = ca * yv - sa * zv;
		out_v.z = ca * zv + sa*yv;
		
		return out_v;
	}
	
	/// <summary>
	/// Radians. y is unchanged, so (0,0,1) rotated by PI/2 gives (1,0,0).
	/// </summary>
	public static Vector3 RotateY(Vector3 v, float angle) {
		 
		Vector3 out_v = v;
		float sa = Mathf.Sin(angle);
		float ca = Mathf.Cos(angle);
		float xv = v.x;
		float zv = v.z;
		
		out_v.x = ca * xv + sa * zv;
		out_v.z = ca * zv - sa * xv;
		
		return out_v;
	}
	
	/// <summary>
	/// Radians. z is unchanged, so (1,0,0) rotated by PI/2 gives (0,1,0).
	/// </summary>
	public static Vector3 RotateZ(Vector3 v, float angle) {
		
		Vector3 out_v = v;
		
		float sa = Mathf.Sin(angle);
		float ca = Mathf.Cos(angle);
		float xv = v.x;
		float yv = v.y;
		
		out_v.x = ca * xv - sa * yv;
		out_v.y = ca * yv + sa * xv;
		
		return out_v;
	}
	
	
	public static float GetSineFast(float value) {
		
		//wrap value to between +/- PI
		value = Mathf.Repeat(value + Mathf.PI, Mathf.PI * 2) - Mathf.PI;
		
		// Parabolic sine approximation, exact at 0, PI/2 and PI. At PI/2 it gives 2 - 1 = 1.
		return 4*invPi*value - 4*invPi2*value*Mathf.Abs(value);
	}
}
