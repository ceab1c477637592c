/*
 * Simulates and draws a 2D water surface that follows the camera, using a recycled pool of points
 * spaced along x. Each camera event first trims and extends the point list around the view in
 * GenerateSurface. Then ResetVertices runs the spring, background-wave and wake physics in
 * UpdateWaves, rebuilds the main and highlight meshes, and slides the child collider to stay under
 * the points. GetHeightAtPoint and AddForce turn a world x into a list index through the inverse
 * span that GenerateSurface stores. Points move between the active list and the free queue but are
 * created only in Awake.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
public class OceanScript : MonoBehaviour
{
	private const int m_MaxVertices = 8000;
	
	/// <summary>
	/// Size of the point pool made in Awake; GenerateSurface stops adding points once the list
	/// holds this many.
	/// </summary>
	public int m_MaxOceanNodes = 100;
	/// <summary>
	/// Overwritten in Awake from the screen width; it fixes the size of the vertex and index
	/// buffers.
	/// </summary>
	public int m_MaxVisibleNodes = 100;
	/// <summary>
	/// World x gap between points; GenerateSurface uses four times this when the camera's
	/// orthographic size is above 10.
	/// </summary>
	public float m_OceanNodeStepRate = 5;
	/// <summary>
	/// Scales each neighbour's splash-height difference into a force on the point.
	/// </summary>
	public float m_SpringConstant = 0.05f;
	/// <summary>
	/// Scales the pull of a point's splash height back toward zero.
	/// </summary>
	public float m_BaselineSpringConstant = 0.005f;
	public float m_Mass = 0.5f;
	/// <summary>
	/// Multiplies a point's speed each update, so at 0.895 an undisturbed point keeps 89.5% of its
	/// speed per step.
	/// </summary>
	public float m_Damping = 0.895f;
	public float m_OutlineHeight = 1;
	public float m_TextureXStretch = 1;
	/// <summary>
	/// Summed in ComputeBackgroundSineWave to give the swell at each x.
	/// </summary>
	public OceanSineWaveDef[] m_BackgroundWaveDefinitions = new OceanSineWaveDef[3];
    /// <summary>
    /// Original y given to every new point; heights are then built on top of it.
    /// </summary>
    public float m_SurfaceGeneratorY;
	/// <summary>
	/// Target wake height is base plus speed height times the wake's speed factor: with these
	/// defaults and a factor of 0.5, that is 4 + 15 = 19.
	/// </summary>
	public float m_WakeWaveBaseHeight = 4;
	public float m_WakeWaveSpeedHeight = 30;
	public float m_MaxWakeDistanceFromBody = 5;
	public float m_WakeFallOffScalar = 1;
	public float m_WakeFallOffFilterScalar = 1;

	/// <summary>
	/// Fixed y levels for the meshes: the lower edge of the surface strips, the boundary between
	/// the two flat bands, and the bottom.
	/// </summary>
	public float m_FoamLayerStartHeight = -5;
	public float m_MidHeight = -20;
	public float m_BaseHeight = -50;

	public bool m_TestWake;
	public float m_ClickWaveForce = 0.1f;
	public float m_ClickWaveWidth = 1.0f;
	public bool m_ClickWaveTestEnabled;
	
	private Color32 m_BaseColor = new Color32(18, 115, 242, 255);
	private Color32 m_TopColor = new Color(67, 182, 224, 255);
	private Color32 m_HighlightColor = new Color32(255, 255, 255, 255);
	/// <summary>
	/// Set by the first Awake only; a later instance logs an error and returns before any of its
	/// own setup runs.
	/// </summary>
	private static OceanScript sm_Ocean;
	
	/// <summary>
	/// Buffers reused on every rebuild; entries past the ones written in a frame are set to the end
	/// point's position.
	/// </summary>
	private Vector3[] vertices;
	private Vector2[] texCoords;
	private Color32[] colors;
	private int[] triangles;
	
	private Vector3[] highlightvertices;
	private Color32[] highlightcolors;
	private int[] highlighttriangles;
	
	private float m_ForcedWakeSpeedFactor = 1.0f;
    /// <summary>
    /// Indexed by (int)WakeType; UpdateWaves refreshes the Horse entry on each update.
    /// </summary>
    public WakeSettings[] m_WakeSettings;
	
	/// <summary>
	/// Points not in the grid list; each point sits in exactly one of the queue or m_GridPoints, so
	/// the total stays at m_MaxOceanNodes.
	/// </summary>
	private Queue<OceanGridPoint> m_FreeGridPoints;
	
	private BoxCollider2D m_BoxCollider;
	private Transform m_BoxColliderTransform;
	private Rigidbody2D m_BoxColliderRigidBody;
	
	private Mesh m_Mesh;
	private Mesh m_HighlightMesh;
	/// <summary>
	/// Active points in ascending x order, because new points are only inserted at the front to the
	/// left or appended to the right.
	/// </summary>
	private List<OceanGridPoint> m_GridPoints;
	private Transform m_Transform;
	private Transform m_MainCameraTransform;
	private Camera m_MainCamera;
	private Vector3 m_Position;
	/// <summary>
	/// 1 / (last x − first x); it turns an x offset from the first point into a 0–1 fraction of the
	/// span.
	/// </summary>
	private float m_InverseArraySizeX;
	/// <summary>
	/// Step rate used to lay out the current points; a different rate clears the list in
	/// GenerateSurface.
	/// </summary>
	private float m_GridStepRate;
	/// <summary>
	/// Running time fed to the background sine waves.
	/// </summary>
	private float m_WaveTimer;
	
    //***** propertries *****/
    public Collider2D OceanCollider { get { return m_BoxCollider; } }
    public Transform OceanColliderTransform { get { return m_BoxColliderTransform; } }
	public Color32   OceanTopColor { get { return m_TopColor; } }
	public static OceanScript Instance {  get { return OceanScript.sm_Ocean; } }
	
    //***** monobehavior methods *****/
	void Awake() 
	{
		// A second ocean skips subscriptions and buffer setup, and leaves sm_Ocean pointing at the
		// first.
		if(OceanScript.sm_Ocean != null)
		{
			Debug.LogError("Only on instance of an ocean is allowed!");
			return;
		}
		OceanScript.sm_Ocean = this;
		
		// account for screen aspect ratio
		float height = 2 * Camera.main.orthographicSize;
		float width = height * Camera.main.aspect;
		
		// base max visible nodes on both level width and how many could fit on a screen
		m_MaxVisibleNodes = (int)Mathf.Ceil(width / m_OceanNodeStepRate) + 10; // + 10 because we're buffering a bit
		if(m_MaxVisibleNodes > m_MaxOceanNodes) 
		{
			m_MaxOceanNodes = m_MaxVisibleNodes * 2; // just give us a super generous buffer
			Debug.LogError("Automatically increasing ocean nodes to " + m_MaxOceanNodes);
		}
		
		// Room for eight vertices and twelve indices per visible node; UpdateMesh writes four and
		// six for each surface segment, plus eight and twelve for the two flat bands.
		this.vertices = new Vector3[((m_MaxVisibleNodes - 1) * 8) + 8];
		this.texCoords = new Vector2[((m_MaxVisibleNodes - 1) * 8) + 8];
		this.colors = new Color32[((m_MaxVisibleNodes - 1) * 8) + 8];
		this.triangles = new int[((m_MaxVisibleNodes - 1) * 12) + 12];
		
		this.highlightvertices = new Vector3[((m_MaxVisibleNodes - 1) * 8) + 8];
		this.highlightcolors = new Color32[((m_MaxVisibleNodes - 1) * 8) + 8];
		this.highlighttriangles = new int[((m_MaxVisibleNodes - 1) * 12) + 12];
		
		m_Mesh = new Mesh();
		m_Mesh.MarkDynamic();
		
		
		// The highlight child is optional; without it the highlight arrays are still filled but
		// never uploaded.
		Transform highlight = this.transform.FindChild("OceanHighlight");
		if(highlight)
		{
			m_HighlightMesh = new Mesh();
			highlight.GetComponent<MeshFilter>().sharedMesh = m_HighlightMesh;
			m_HighlightMesh.MarkDynamic();
			m_HighlightMesh.name = "Ocean Highlight";
		}
		
		m_Transform = this.transform;
	
		GetComponent<MeshFilter>().sharedMesh = m_Mesh;
		m_Mesh.name = "Ocean Mesh";
		
		// Requires a child named "Ocean Collider" with a BoxCollider2D; its Rigidbody2D is used to
		// move it in ResetVertices.
		m_BoxColliderTransform = m_Transform.FindChild("Ocean Collider");
		m_BoxCollider = m_BoxColliderTransform.GetComponent<BoxCollider2D>();
		m_BoxColliderRigidBody = m_BoxCollider.GetComponent<Rigidbody2D>();
		
		m_MainCamera = Camera.main;
		m_MainCameraTransform = Camera.main.transform;
		m_Position = m_Transform.position;
		
		m_GridPoints = new List<OceanGridPoint>(m_MaxOceanNodes);
		m_FreeGridPoints = new Queue<OceanGridPoint>(m_MaxOceanNodes);
		// The whole pool is created here, so later frames only dequeue and enqueue existing
		// points.
		for(int i = 0; i < m_MaxOceanNodes; ++i) 
		{
			m_FreeGridPoints.Enqueue(new OceanGridPoint());
		}
		
		// Rebuilds are driven by the camera event; the direct call builds the first grid and mesh
		// right away.
		GradientSky.ColoursChanged += OnColorsChanged;
		GameCamera.OnCameraUpdate += OnCameraUpdate;
		OnCameraUpdate();
	}
	
	/// <summary>
	/// Compares against the collider's top edge in world space: transform y + center y + half the
	/// height, e.g. 0 + (−10) + 10 = 0.
	/// </summary>
	public bool HasObjectFallenInWater(float yCoord)
    {
        if(yCoord < m_BoxColliderTransform.position.y + m_BoxCollider.center.y + m_BoxCollider.size.y * 0.5f)
            return true;
        return false;
    }
    /// <summary>
    /// Sums offset + amplitude · sin((x + time · speed) · stretch) over all definitions; with no
    /// definitions the result is 0.
    /// </summary>
    private float ComputeBackgroundSineWave(float input, float timeScale)
    {
        float value = 0.0f;
        for (int i = 0; i < m_BackgroundWaveDefinitions.Length; ++i)
        {
            OceanSineWaveDef waveDef = m_BackgroundWaveDefinitions[i];

            value += waveDef.m_Offset + (waveDef.m_Amplitude * Mathf.Sin((input + (timeScale * waveDef.m_WaveSpeed)) * waveDef.m_Stretch));
        }
        return value;
    }

    /// <summary>
    /// The points kept span the camera centre ± 0.8 of the view width: a width of 32 keeps points
    /// within 25.6 of centre, wider than the half-screen of 16.
    /// </summary>
    private void OnCameraUpdate()
    {
        m_Position = m_Transform.position;
        m_WaveTimer += Time.deltaTime;
        
        float height = 2 * m_MainCamera.orthographicSize;
        float width = height * m_MainCamera.aspect;
        
        float minWorldPos = m_MainCameraTransform.position.x - (width/2);
        float maxWorldPos = m_MainCameraTransform.position.x + (width/2);
        
        // While paused the points and meshes stay as they are, but the wave timer still advances
        // above.
        if(!GameController.IsPaused) 
        {
            GenerateSurface((minWorldPos + maxWorldPos)* 0.5f, (maxWorldPos-minWorldPos) * 0.8f);
            ResetVertices();
        }
        
        if(m_ClickWaveTestEnabled) 
        {
            if(Input.GetMouseButtonDown(0))
            {
                Vector3 position = Camera.main.ScreenToWorldPoint(Input.mousePosition);
                AddForce(position.x, m_ClickWaveForce, m_ClickWaveWidth, true);
            }
        }
    }
	/// <summary>
	/// Without splash this gives the first point's original y plus the swell at x, ignoring splash
	/// and wake; otherwise it interpolates the neighbours' heights including splash but without
	/// wake. Both are offset by the cached ocean y.
	/// </summary>
	public float GetHeightAtPoint(float xCoord, bool includeSplash = true)
    {
        // seed garanteees that there will be an element, but just incase that last minute refactor..
        if (!includeSplash)
            return m_Position.y + m_GridPoints[0].m_OriginalPosition.y + ComputeBackgroundSineWave(xCoord, m_WaveTimer);
        OceanGridPoint pointBefore, pointAfter;
        // Uses the fraction between the two points found: with heights 2 and 4 and frac 0.25, the
        // result is ocean y + 2.5.
        float frac = FindClosestGridPoints(xCoord, out pointBefore, out pointAfter);
        if (pointBefore != null && pointAfter != null)
        {
            return m_Position.y + pointBefore.m_PositionWithoutWake.y + (pointAfter.m_PositionWithoutWake.y - pointBefore.m_PositionWithoutWake.y) * frac;
        }
        else if (pointBefore != null)
        {
            return m_Position.y + pointBefore.m_PositionWithoutWake.y;
        }
        else if (pointAfter != null)
        {
            return m_Position.y + pointAfter.m_PositionWithoutWake.y;
        }

        return m_Position.y;
    }

    /// <summary>
    /// Adds force to the speed of points from the one found for center − width/2 through the one
    /// for center + width/2, weighted by distance from center; a zero width pushes only the one
    /// point found.
    /// </summary>
    public void AddForce(float center, float force, float width, bool addSplash)
    {
        OceanGridPoint point = FindClosestGridPoint(center - width / 2f);
        if (point == null)
            return;

        if (width == 0.0f)
        {
            if (point != null)
                point.m_Speed += force;
        }
        else
        {
            OceanGridPoint point2 = FindClosestGridPoint(center + width / 2f);
            if (point != null && point2 != null)
            {
                int index1 = m_GridPoints.IndexOf(point);
                int index2 = m_GridPoints.IndexOf(point2);
                if (index1 >= 0 && index2 >= 0)
                {
                    for (int i = index1; i <= index2; ++i)
                    {
                        OceanGridPoint p = m_GridPoints[i];
                        // Linear falloff: with width 2, a point 0.5 from center gets 1 − 0.25 =
                        // 0.75 of the force, and a point at either edge gets 0.5.
                        float factor = 1.0f - Mathf.Clamp01(Mathf.Abs(p.m_Position.x - center) / width);
                        p.m_Speed += force * factor;

                    }
                }
            }
        }

        if(addSplash)
        {
            Vector3 worldPosition = point.m_Position;
            worldPosition.x += m_Transform.position.x;
            worldPosition.y += m_Transform.position.y;
        }
    }
    private OceanGridPoint FindClosestGridPoint(float xCoord)
    {
        if (m_GridPoints.Count > 0)
        {
            OceanGridPoint seedPoint = m_GridPoints[0];

            // Example: first x 0, last x 100 and 21 points give 37 → 0.37 × 20 = 7.4 → index 7 (x
            // 35). Truncation picks the point at or left of x, and out-of-range x clamps to an end
            // point.
            float fIndex = (xCoord - seedPoint.m_Position.x) * m_InverseArraySizeX;
            fIndex = Mathf.Clamp(fIndex * (m_GridPoints.Count - 1), 0, m_GridPoints.Count - 1);

            int index = (int)fIndex;

            return m_GridPoints[index];
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Returns the fraction between the two points: x 37 in the example above gives 7.4, so points
    /// 7 and 8 with 0.4. A whole fIndex gives the same point twice and 0.
    /// </summary>
    private float FindClosestGridPoints(float xCoord, out OceanGridPoint pointBefore, out OceanGridPoint pointAfter)
    {
        if (m_GridPoints != null && m_GridPoints.Count > 0)
        {
            OceanGridPoint seedPoint = m_GridPoints[0];

            float fIndex = (xCoord - seedPoint.m_Position.x) * m_InverseArraySizeX;
            // Scaled by Count - 1 like FindClosestGridPoint, and clamped to Count - 2 so that
            // CeilToInt still has a valid right neighbour. This needs at least two points; with
            // only one, the Ceil index reaches 1 and is out of range.
            fIndex = Mathf.Clamp(fIndex * (m_GridPoints.Count - 1), 0, m_GridPoints.Count - 2);

            int index1 = Mathf.FloorToInt(fIndex);
            int index2 = Mathf.CeilToInt(fIndex);

            pointBefore = m_GridPoints[index1];
            pointAfter = m_GridPoints[index2];

            return fIndex - index1;
        }

        pointBefore = null;
        pointAfter = null;
        return 0;
    }

    /// <summary>
    /// Trims points outside worldPos ± visibleOcean from both ends, then adds points outward one
    /// step at a time. Example, from empty with worldPos 0, visibleOcean 25.6 and step 5: the left
    /// loop adds 0 to −20 and the right adds 5 to 20, 9 points in all, with an inverse span of
    /// 1/40.
    /// </summary>
    private void GenerateSurface(float worldPos, float visibleOcean)
    {
        while (m_GridPoints.Count > 0)
        {
            OceanGridPoint seedPoint = m_GridPoints[0];
            if (seedPoint.m_Position.x < worldPos - visibleOcean)
            {
                m_FreeGridPoints.Enqueue(m_GridPoints[0]);
                m_GridPoints.RemoveAt(0);
            }
            else
                break;
        }

        while (m_GridPoints.Count > 0)
        {
            OceanGridPoint seedPoint = m_GridPoints[m_GridPoints.Count - 1];
            if (seedPoint.m_Position.x > worldPos + visibleOcean)
            {
                m_FreeGridPoints.Enqueue(m_GridPoints[m_GridPoints.Count - 1]);
                m_GridPoints.RemoveAt(m_GridPoints.Count - 1);
            }
            else
                break;
        }
        // extend surfaces:
        float stepRate = m_MainCamera.orthographicSize > 10.0f ? m_OceanNodeStepRate * 4.0f : m_OceanNodeStepRate;
        // Points laid out at another step rate go back to the free queue, so the points stay
        // evenly spaced.
        if (stepRate != m_GridStepRate)
        {
            // Every point goes back to the queue, and the list is rebuilt from worldPos below at
            // the new spacing.
            m_GridStepRate = stepRate;
            foreach (OceanGridPoint point in m_GridPoints)
            {
                m_FreeGridPoints.Enqueue(point);
            }
            m_GridPoints.Clear();
        }

        float xLeft = 0.0f;
        float xRight = stepRate;
        if (m_GridPoints.Count > 0)
        {
            OceanGridPoint leftPoint = m_GridPoints[0];
            OceanGridPoint rightPoint = m_GridPoints[m_GridPoints.Count - 1];
            xLeft = leftPoint.m_OriginalPosition.x - stepRate;
            xRight = rightPoint.m_OriginalPosition.x + stepRate;
        }
        else
        {
            xLeft = worldPos;
            xRight = worldPos + stepRate;
        }
        // New edge points start at the current edge point's height, so the surface does not jump
        // where they join.
        for (; xLeft > worldPos - visibleOcean + stepRate && m_GridPoints.Count < m_MaxOceanNodes; xLeft -= stepRate)
        {
            Vector2 v = new Vector2(xLeft, m_SurfaceGeneratorY);
            // The loop condition keeps the list under m_MaxOceanNodes, so by the pool rule the
            // queue still has a point here.
            OceanGridPoint p = m_FreeGridPoints.Dequeue();
            p.Reset();

            p.m_Position = v;
            p.m_OriginalPosition = v;
            if (m_GridPoints.Count > 0)
            {
                OceanGridPoint firstPoint = m_GridPoints[0];
                p.m_Position.y = firstPoint.m_Position.y;
            }
            m_GridPoints.Insert(0, p);
        }

        for (; xRight < worldPos + visibleOcean - stepRate && m_GridPoints.Count < m_MaxOceanNodes; xRight += stepRate)
        {
            Vector2 v = new Vector2(xRight, m_SurfaceGeneratorY);
            OceanGridPoint p = m_FreeGridPoints.Dequeue();
            
            p.Reset();
            p.m_Position = v;
            p.m_OriginalPosition = v;
            if (m_GridPoints.Count > 0)
            {
                OceanGridPoint lastPoint = m_GridPoints[m_GridPoints.Count - 1];
                p.m_Position.y = lastPoint.m_Position.y;
            }
            m_GridPoints.Add(p);
        }

        if (m_GridPoints.Count > 0)
        {
            OceanGridPoint firstPoint = m_GridPoints[0];
            OceanGridPoint lastPoint = m_GridPoints[m_GridPoints.Count - 1];
            // Uses the ends' x positions, which the lookups treat as evenly spaced across the
            // list.
            m_InverseArraySizeX = 1.0f / (lastPoint.m_Position.x - firstPoint.m_Position.x);
        }
    }

    /// <summary>
    /// New colours are written into the mesh colour arrays at the next rebuild.
    /// </summary>
    private void OnColorsChanged(GradientSky.SkySettings newSettings)
    {
        m_BaseColor = newSettings.m_OceanColorBottom;
        m_TopColor = newSettings.m_OceanColorTop;
        m_HighlightColor = newSettings.m_OceanColorHighlight;
    }

    /// <summary>
    /// Passes the range 1 to Count − 1; the mesh builders use the point before index 1 as the left
    /// edge of the first segment, and UpdateWaves reads index 1, so at least two points are needed.
    /// </summary>
    private void ResetVertices()
    {
        int numPoints = m_GridPoints.Count;

        int firstVisiblePoint = 1;

        int lastVisiblePoint = numPoints - 1;

        // account for computed waves
        UpdateWaves(numPoints);

        // Find visible ocean:
        if (firstVisiblePoint == -1)
            firstVisiblePoint = 0;

        if (lastVisiblePoint == -1)
            lastVisiblePoint = m_GridPoints.Count - 1;

	    OceanGridPoint startPoint, endPoint;
		// Surface texture v runs from 0.01 at the strip's lower edge to 0.99 at the water line.
		UpdateMesh(firstVisiblePoint, lastVisiblePoint, 0.01f, 0.99f, out startPoint, out endPoint);
		UpdateHightlightMesh(firstVisiblePoint, lastVisiblePoint, endPoint);

	    // update the collider
	    Vector3 middle = (startPoint.m_Position + endPoint.m_Position) * 0.5f;
	    // Only x follows the midpoint of the first and last point; the collider's y is kept.
	    if (m_BoxCollider != null && m_BoxColliderRigidBody != null) 
	    {
	        Vector3 pos = m_BoxColliderTransform.position;
	        pos.x = middle.x;
	        m_BoxColliderRigidBody.MovePosition(pos);
	    }
    }
	
    /// <summary>
    /// Wake position is an x value compared with point x in UpdateWaves; points at smaller x get
    /// the wake.
    /// </summary>
    public void EnableWake(WakeType type, float position, bool enable, float speedFactor)
    {
		m_WakeSettings[(int)type].enabled = enable;
		m_WakeSettings[(int)type].position = position;
		m_WakeSettings[(int)type].speedFactor = speedFactor;
    }
    /// <summary>
    /// Walks the points left to right, carrying the left neighbour forward, and updates each
    /// point's speed, splash and wake height. It then sets three heights: the original y plus the
    /// swell, plus the splash, and plus the wake.
    /// </summary>
    private void UpdateWaves(int numPoints)
    {
		for(int j = 0; j < m_WakeSettings.Length; ++j) {
			WakeSettings ws = m_WakeSettings[j];
			if(ws.enabled)
			    ws.invDistanceFromBody = 1.0f / ws.maxDistanceFromBody;
		}
        
        // Also refreshes each enabled wake's inverse distance before the walk.
        float inverseMass = 1.0f / m_Mass;
		
		Horse horse = null;
		bool isJetOn = false;
        // get all our horse information
        if (GameController.SharedController)
        {
            horse = GameController.SharedController.PlayerHorse;
			// The horse's wake runs only with its engine on and either on the ocean surface or
			// with the rocket power-up.
			if(horse != null)
				isJetOn = horse.m_IsEngineOn && (horse.CurrentSurfaceState == Horse.SurfaceState.Ocean || horse.PowerUpState == ChestScript.PowerupType.Rocket);
        }
        
		if(horse != null) { 
			EnableWake(WakeType.Horse, GameController.CurrentPlayerPosition.x, isJetOn, horse.BoostRatio);
		} else {
			m_WakeSettings[(int)WakeType.Horse].enabled = false;
		}

        // Blend rate toward the target wake height: at time scale 1 each step closes 10% of the
        // gap.
        float timeScaler = 0.1f * Time.timeScale;

        bool isPaused = GameController.IsPaused;
        
		int i = 0;
        // p1 is the left neighbour, p3 the current point and p2 the right one; at i = 0 p1 is p3,
        // so the first point gets no left force.
        OceanGridPoint p1 = m_GridPoints[i > 0 ? i - 1 : i];
        OceanGridPoint p2 = m_GridPoints[i + 1];
        OceanGridPoint p3 = m_GridPoints[i];
        if (!isPaused)
        {
        for (; i < numPoints - 1; i++)
        {
            p2 = m_GridPoints[i + 1];

            // add forces from neighbours
            float leftDiff = p1.m_SplashHeight - p3.m_SplashHeight;
            float rightDiff = p2.m_SplashHeight - p3.m_SplashHeight;

            leftDiff *= m_SpringConstant;
            rightDiff *= m_SpringConstant;

            float baselineDiff = (0.0f) - p3.m_SplashHeight;
            baselineDiff *= m_BaselineSpringConstant;

            float totalForce = (leftDiff + rightDiff + baselineDiff);
            // Example: left splash 2, own 0, right 0, spring 0.05 and mass 0.5 give a force of 0.1
            // and an acceleration of 0.2.
            float acceleration = totalForce * inverseMass;

            float localWakeHeight = 0.0f;

			// compute all active wakes forces affecting this point
            for (int w = 0; w < m_WakeSettings.Length; ++w)
            {
				WakeSettings ws = m_WakeSettings[w];
				
				if(!ws.enabled) {
					// A disabled wake lets the stored height decay by 5% per update, unless an
					// enabled wake gives a higher value.
					localWakeHeight = Mathf.Max(localWakeHeight, p3.m_WakeHeight * 0.95f); // smooth transition to alternate wave form
					continue;
				}
				
				// if its behing us.
				if(p3.m_Position.x < ws.position) 
				{
	                float distanceFromWaveBody = ws.position - p3.m_Position.x;

	                float falloffScalar = 1.0f;
	                float filterScalar = timeScaler;
	                // Within the ramp the height grows from 0 at the body to full at
	                // maxDistanceFromBody: with a max of 5, a point 2 behind gets 0.4.
	                if (distanceFromWaveBody < ws.maxDistanceFromBody)
	                {
	                    falloffScalar = Mathf.Clamp01(distanceFromWaveBody * ws.invDistanceFromBody);
	                }
	                else
	                {
	                    // Past the ramp the height tapers with the distance behind the body.
	                    falloffScalar = 1.0f - Mathf.Clamp01(distanceFromWaveBody * ws.invDistanceFromBody * ws.fallOffScalar);
	                    filterScalar *= ws.fallOffFilterScalar;
	                }

					// changing waves based on how fast we're goingh
	                float baseWaveHeight = m_WakeWaveBaseHeight;
	                // Faster sources raise the wake's target height.
	                baseWaveHeight += m_WakeWaveSpeedHeight * ws.speedFactor;
					
					// its possible that multipler waves are affecting the point, only accept the highest
	                localWakeHeight = Mathf.Max(localWakeHeight, p3.m_WakeHeight + (baseWaveHeight * falloffScalar - p3.m_WakeHeight) * filterScalar);
				}
            }
            
            // Each wake moves the old height part of the way toward base height × falloff: from 0
            // toward 19 at rate 0.1 gives 1.9, and the highest value from all wakes is kept.
            p3.m_WakeHeight = localWakeHeight;
            // Damped speed plus spring acceleration is integrated into the splash height.
            p3.m_Speed = m_Damping * p3.m_Speed + acceleration;
            p3.m_SplashHeight += p3.m_Speed;
            
            // The three stored heights are nested: swell only, then swell plus splash, then swell
            // plus splash plus wake for the drawn position.
            p3.m_PositionWithoutWakeOrSplash.y = p3.m_OriginalPosition.y + this.ComputeBackgroundSineWave(p3.m_Position.x, m_WaveTimer);
            p3.m_PositionWithoutWake.y = p3.m_PositionWithoutWakeOrSplash.y + p3.m_SplashHeight;
            
            p3.m_Position.y = p3.m_PositionWithoutWake.y + p3.m_WakeHeight;

            p1 = p3;
            p3 = p2;
        }
        }
    }
	
    /// <summary>
    /// Writes one quad per segment between point i − 1 and point i, from the water line down to
    /// m_FoamLayerStartHeight. It then adds two flat bands spanning the first to the last point,
    /// from foam height to m_MidHeight and from m_MidHeight to m_BaseHeight, and returns the end
    /// points for the collider.
    /// </summary>
    private void UpdateMesh(int firstVisiblePoint, int lastVisiblePoint, float minOceanYTexCoord, float maxOceanYTexCoord, out OceanGridPoint startPointOut, out OceanGridPoint endPointOut)
    {
		int vertIndex = 0;
        int triIndex = 0;
        // 0.0078125 is 1/128, so one texture repeat spans 128 world units divided by the stretch.
        float textureScale = 0.0078125f * m_TextureXStretch;
        OceanGridPoint startPoint = m_GridPoints[0];
        OceanGridPoint endPoint = m_GridPoints[m_GridPoints.Count - 1];
        
        // Subtracting the whole repeats before the first point keeps u small: x 300 at scale 1/128
        // gives 2.34, floor 2, so u at x 300 is 0.34.
        float textureOffsetX = Mathf.Floor(startPoint.m_Position.x * textureScale); // no tiling on x
        
        // build the trapezoidal wave surface
        int i = firstVisiblePoint;

        // build the first vertex
        OceanGridPoint leftPoint = m_GridPoints[i - 1];
        // having one more (-1 instead of 2) on every side as the collider needs it
        Vector2 xLeft = leftPoint.m_Position;
        // Vertices at foam height get v = min and vertices at the water line get v = max.
        Vector2 xTexLeft = new Vector2(xLeft.x * textureScale - textureOffsetX, minOceanYTexCoord);
        Vector3 xLeftTop = new Vector3(xLeft.x, m_FoamLayerStartHeight);
        Vector3 xRTLeft = new Vector2(xLeft.x * textureScale - textureOffsetX, maxOceanYTexCoord);
        Vector3 xLeftBot = new Vector3(xLeft.x, xLeft.y);
        
        int lastInteration = lastVisiblePoint;

        // Each pass writes the left pair and then the right pair, and two triangles share the
        // middle edge; the right pair becomes the next left pair.
        for (; i < lastInteration; ++i)
        {
            OceanGridPoint rightPoint = m_GridPoints[i];

            Vector2 xRight = rightPoint.m_Position;
            Vector2 xTexRight = new Vector2(xRight.x * textureScale - textureOffsetX, minOceanYTexCoord);
            Vector3 xRightTop = new Vector3(xRight.x, m_FoamLayerStartHeight);
            Vector2 xRTRight = new Vector2(xRight.x * textureScale - textureOffsetX, maxOceanYTexCoord);
            Vector3 xRightBot = new Vector3(xRight.x, xRight.y);
            
            this.colors[vertIndex] = m_TopColor;
            this.texCoords[vertIndex] = xTexLeft;
            this.vertices[vertIndex++] = xLeftTop;

            this.colors[vertIndex] = m_TopColor;
            this.texCoords[vertIndex] = xRTLeft;
            this.vertices[vertIndex++] = xLeftBot;

            this.colors[vertIndex] = m_TopColor;
            this.texCoords[vertIndex] = xTexRight;
            this.vertices[vertIndex++] = xRightTop;

            this.colors[vertIndex] = m_TopColor;
            this.texCoords[vertIndex] = xRTRight;
            this.vertices[vertIndex++] = xRightBot;

            this.triangles[triIndex++] = vertIndex - 4;
            this.triangles[triIndex++] = vertIndex - 3;
            this.triangles[triIndex++] = vertIndex - 2;

            this.triangles[triIndex++] = vertIndex - 2;
            this.triangles[triIndex++] = vertIndex - 3;
            this.triangles[triIndex++] = vertIndex - 1;

            leftPoint = rightPoint;

            xLeftTop = xRightTop;
            xLeftBot = xRightBot;

            xTexLeft = xTexRight;
            xRTLeft = xRTRight;

            xLeft = xRight;
        }

        // have a left wall
        this.colors[vertIndex] = m_BaseColor;
        // Upper band: its lower edge uses the base colour and its upper edge the top colour, so
        // the colour blends across it; all its vertices use u 0.
        this.texCoords[vertIndex] = new Vector2(0, minOceanYTexCoord);
        this.vertices[vertIndex++] = new Vector3(startPoint.m_Position.x, m_MidHeight, 0);
        this.colors[vertIndex] = m_TopColor;
        this.texCoords[vertIndex] = new Vector2(0, minOceanYTexCoord);
        this.vertices[vertIndex++] = new Vector3(startPoint.m_Position.x, m_FoamLayerStartHeight, 0);
        this.colors[vertIndex] = m_BaseColor;
        this.texCoords[vertIndex] = new Vector2(0, minOceanYTexCoord);
        this.vertices[vertIndex++] = new Vector3(endPoint.m_Position.x, m_MidHeight, 0);
        this.colors[vertIndex] = m_TopColor;
        this.texCoords[vertIndex] = new Vector2(0, minOceanYTexCoord);
        this.vertices[vertIndex++] = new Vector3(endPoint.m_Position.x, m_FoamLayerStartHeight, 0);

        this.triangles[triIndex++] = vertIndex - 4;
        this.triangles[triIndex++] = vertIndex - 3;
        this.triangles[triIndex++] = vertIndex - 2;

        this.triangles[triIndex++] = vertIndex - 2;
        this.triangles[triIndex++] = vertIndex - 3;
        this.triangles[triIndex++] = vertIndex - 1;

        // background layer
        this.colors[vertIndex] = m_BaseColor;
        // Lower band: base colour on all four vertices, with u matching the surface texture at the
        // ends.
        this.texCoords[vertIndex] = new Vector2(startPoint.m_Position.x * textureScale - textureOffsetX, minOceanYTexCoord);
        this.vertices[vertIndex++] = new Vector3(startPoint.m_Position.x, m_BaseHeight, 0.0f);
        this.colors[vertIndex] = m_BaseColor;
        this.texCoords[vertIndex] = new Vector2(startPoint.m_Position.x * textureScale - textureOffsetX, minOceanYTexCoord);
        this.vertices[vertIndex++] = new Vector3(startPoint.m_Position.x, m_MidHeight, 0.0f);

        this.colors[vertIndex] = m_BaseColor;
        this.texCoords[vertIndex] = new Vector2(endPoint.m_Position.x * textureScale - textureOffsetX, minOceanYTexCoord);
        this.vertices[vertIndex++] = new Vector3(endPoint.m_Position.x, m_BaseHeight, 0.0f);
        this.colors[vertIndex] = m_BaseColor;
        this.texCoords[vertIndex] = new Vector2(endPoint.m_Position.x * textureScale - textureOffsetX, minOceanYTexCoord);
        this.vertices[vertIndex++] = new Vector3(endPoint.m_Position.x, m_MidHeight, 0.0f);

        this.triangles[triIndex++] = vertIndex - 4;
        this.triangles[triIndex++] = vertIndex - 3;
        this.triangles[triIndex++] = vertIndex - 2;

        this.triangles[triIndex++] = vertIndex - 2;
        this.triangles[triIndex++] = vertIndex - 3;
        this.triangles[triIndex++] = vertIndex - 1;
        
        // Unwritten vertex slots are set to the end point's position.
        i = vertIndex;
        Vector3 v = endPoint.m_Position;
        for (; i < this.vertices.Length; ++i)
        {
            this.vertices[i] = v;
        }

        // The whole buffers are uploaded, including the slots filled above.
        m_Mesh.vertices = this.vertices;
        m_Mesh.uv = this.texCoords;
        m_Mesh.triangles = this.triangles;
        m_Mesh.colors32 = this.colors;
        m_Mesh.RecalculateBounds();
        
        startPointOut = startPoint;
        endPointOut = endPoint;
    }
	
    /// <summary>
    /// Builds a strip m_OutlineHeight tall on top of the water line, over the same segments as the
    /// surface, in the highlight colour.
    /// </summary>
    private void UpdateHightlightMesh(int firstVisiblePoint, int lastVisiblePoint, OceanGridPoint endPoint)
    {
        int vertIndex = 0;
        int triIndex = 0;
        
        // build the trapezoidal wave surface
        int i = firstVisiblePoint;

        // build the first vertex
        OceanGridPoint leftPoint = m_GridPoints[i - 1];
        // having one more (-1 instead of 2) on every side as the collider needs it
        Vector2 xLeft = leftPoint.m_Position;
        
        int lastInteration = lastVisiblePoint;

        for (; i < lastInteration; ++i)
        {
            OceanGridPoint rightPoint = m_GridPoints[i];

            Vector2 xRight = rightPoint.m_Position;
            
            this.highlightcolors[vertIndex] = m_HighlightColor;
            this.highlightvertices[vertIndex++] = new Vector3(xLeft.x, xLeft.y, 0);

            this.highlightcolors[vertIndex] = m_HighlightColor;
            this.highlightvertices[vertIndex++] = new Vector3(xLeft.x, xLeft.y + m_OutlineHeight, 0);

            this.highlightcolors[vertIndex] = m_HighlightColor;
            this.highlightvertices[vertIndex++] = new Vector3(xRight.x, xRight.y, 0);

            this.highlightcolors[vertIndex] = m_HighlightColor;
            this.highlightvertices[vertIndex++] = new Vector3(xRight.x, xRight.y + m_OutlineHeight, 0);

            this.highlighttriangles[triIndex++] = vertIndex - 4;
            this.highlighttriangles[triIndex++] = vertIndex - 3;
            this.highlighttriangles[triIndex++] = vertIndex - 2;

            this.highlighttriangles[triIndex++] = vertIndex - 2;
            this.highlighttriangles[triIndex++] = vertIndex - 3;
            this.highlighttriangles[triIndex++] = vertIndex - 1;

            leftPoint = rightPoint;
            xLeft = xRight;
        }
        
        // Slots past the written strip take the end point's position, as in UpdateMesh.
        i = vertIndex;
        Vector3 v = endPoint.m_Position;
        for (; i < this.highlightvertices.Length; ++i)
        {
            this.highlightvertices[i] = v;
        }

        // Upload is skipped when Awake found no highlight child.
        if(m_HighlightMesh)
        {
            m_HighlightMesh.vertices = this.highlightvertices;
            m_HighlightMesh.triangles = this.highlighttriangles;
            m_HighlightMesh.colors32 = this.highlightcolors;
            m_HighlightMesh.RecalculateBounds();
        }
    }

}
