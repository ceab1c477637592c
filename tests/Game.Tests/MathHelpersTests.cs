/*
 * These tests check the easing, bounce and fast-sine helpers against fixed sample values, to four
 * decimal places.
 */
using UnityEngine;
using Xunit;

public class MathHelpersTests
{
	[Fact]
	public void EasingFollowsTheValuesItsCommentsGive()
	{
		Assert.Equal(0.5f, MathHelpers.EaseValueInOut(1f, 2f), 4);
		Assert.Equal(1f, MathHelpers.EaseValueInOut(5f, 2f), 4);
		Assert.Equal(0.5f, MathHelpers.EaseValueOut(0.5f, 2f), 4);
		Assert.Equal(0.75f, MathHelpers.BounceTime(6f / 11f), 4);
		Assert.Equal(0.5f, MathHelpers.BounceTimeInOut(0.5f), 4);
		Assert.Equal(-1f, MathHelpers.GetSineFast(-Mathf.PI * 0.5f), 4);
	}
}
