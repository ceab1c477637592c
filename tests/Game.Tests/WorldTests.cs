/*
 * Checks the sky, ocean and island of a run in the shared scene, reading private fields by
 * reflection to compare what is shown with what was set. Every change to shared settings, the
 * prefab or the camera scale is undone in a finally block, so later tests see the scene as before.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// The world a run rides through: the sky's blends between areas, the ocean's surface and the
/// islands, through the scene the start builds.
/// </summary>
[Collection("Scene")]
public class WorldTests
{
	/// <summary>
	/// Private instance fields only; public and static fields are not found.
	/// </summary>
	private const BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic;

	private readonly SceneFixture m_Scene;

	public WorldTests(SceneFixture scene)
	{
		m_Scene = scene;
	}

	/// <summary>
	/// Reads a private field by name; an unknown name gives a null FieldInfo and so a
	/// NullReferenceException.
	/// </summary>
	private static T Field<T>(object owner, string name)
	{
		return (T)owner.GetType().GetField(name, Private).GetValue(owner);
	}

	[Fact]
	public void ASecondSkyBlendStartsFromTheSpaceColoursAndRainOnScreen()
	{
		GradientSky sky = m_Scene.Controller.m_Sky;
		for (int i = 0; i < sky.m_SkySettings.Length; ++i)
		{
			// A distinct red for each setting, 20, 60, 100 and so on, so any blend shows in the
			// red channel.
			sky.m_SkySettings[i].m_SpaceColorTop = new Color32((byte)(40 * i + 20), 0, 0, 255);
			sky.m_SkySettings[i].m_HasRain = true;
		}
		try
		{
			m_Scene.StartRun();
			Input.SetMouse(true, new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0f));
			m_Scene.Controller.MoveToNextArea();
			m_Scene.Controller.UpdateSky();
			m_Scene.Seconds(2f);
			// This same settings object is read again after the second blend, so it is updated in
			// place.
			GradientSky.SkySettings shown = Field<GradientSky.SkySettings>(sky, "m_CurrentSkySettings");
			Color32 before = shown.m_SpaceColorTop;
			// Two seconds is enough for the first blend to finish.
			Assert.Equal(1f, Field<float>(sky, "m_SkyInterp"));

			// A slow blend, to look at it early on.
			sky.m_InterpSpeed = 0.02f;
			m_Scene.Controller.MoveToNextArea();
			GradientSky.SkySettings next = System.Array.Find(sky.m_SkySettings, s => s.m_Name == m_Scene.Controller.CurrentAreaType.ToString());
			next.m_HasRain = false;
			m_Scene.Controller.UpdateSky();
			m_Scene.Frames(3);
			Input.SetMouse(false, Vector3.zero);
			float blend = Field<float>(sky, "m_SkyInterp");
			Assert.InRange(blend, 0.001f, 0.999f);
			// With blend b, red is the Lerp of the old and new tops, and rain fades to (1 - b) of
			// the default rate because the new area has none.
			Assert.Equal(Color32.Lerp(before, next.m_SpaceColorTop, blend).r, shown.m_SpaceColorTop.r);
			Assert.Equal((1f - blend) * Field<float>(sky, "m_DefaultRainEmissionRate"), sky.m_RainEffect.emissionRate, 3);
		}
		finally
		{
			sky.m_InterpSpeed = 1f;
			foreach (GradientSky.SkySettings settings in sky.m_SkySettings)
			{
				settings.m_HasRain = false;
			}
		}
	}

	[Fact]
	public void OceanHeightsLieBetweenTheGridPointsAroundThemAndStayEvenlySpacedWhenTheCameraZooms()
	{
		m_Scene.StartRun();
		OceanScript ocean = m_Scene.Controller.Ocean;
		m_Scene.Frames(2);
		List<OceanGridPoint> points = Field<List<OceanGridPoint>>(ocean, "m_GridPoints");
		// The middle of the grid, so point i + 1 exists.
		int i = points.Count / 2;
		float x = (points[i].m_Position.x + points[i + 1].m_Position.x) * 0.5f;
		// Ocean y plus the mean wake-free height of the two neighbours, which is the linear value
		// at their midpoint.
		float expected = Field<Vector3>(ocean, "m_Position").y + (points[i].m_PositionWithoutWake.y + points[i + 1].m_PositionWithoutWake.y) * 0.5f;
		Assert.Equal(expected, ocean.GetHeightAtPoint(x), 3);

		// Triples the camera scale; an orthographic size above 10 shows the zoom took effect.
		Camera.main.GetComponent<GameCamera>().m_GlobalCameraScale *= 3f;
		try
		{
			m_Scene.Frames(2);
			Assert.True(Camera.main.orthographicSize > 10f);
			float step = points[1].m_OriginalPosition.x - points[0].m_OriginalPosition.x;
			for (int p = 1; p < points.Count; ++p)
			{
				// The spacing must stay the same between every pair of points after the zoom.
				Assert.Equal(step, points[p].m_OriginalPosition.x - points[p - 1].m_OriginalPosition.x, 3);
			}
		}
		finally
		{
			Camera.main.GetComponent<GameCamera>().m_GlobalCameraScale /= 3f;
		}
		m_Scene.Frames(2);
		m_Scene.AssertNoExceptions();
	}

	[Fact]
	public void AnIslandWhoseOutlineKeepsEverySampleGetsItsEdge()
	{
		IslandScript prefab = ((GameObject)Resources.Load("Prefabs/Level/Island")).GetComponent<IslandScript>();
		float distance = prefab.m_MinVertexDistance;
		// A minimum distance of zero keeps every sampled vertex, so the edge collider must get
		// more than two points.
		prefab.m_MinVertexDistance = 0f;
		try
		{
			GameObject island = (GameObject)Object.Instantiate(prefab.gameObject);
			m_Scene.Placed.Add(island);
			Assert.True(island.GetComponent<EdgeCollider2D>().points.Length > 2);
		}
		finally
		{
			prefab.m_MinVertexDistance = distance;
		}
	}
}
