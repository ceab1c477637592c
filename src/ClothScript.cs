using UnityEngine;

/*
	Example of using a grid of point masses to simulate a cloth-like surface.
	
	When texturing the cloth, it's useful to inset the UV's by half a pixel (pic1) or a whole pixel (pic2) to avoid
	rounding errors causing seams to appear between the edges of the cloth.
*/

[RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
public class ClothScript : MonoBehaviour
{
	public enum PinType {
		PinToLeft,
		PinToRight,
		PinToTop,
		PinToBottom,
	}

	public bool m_WindEnabled;
	public bool m_AttachedToVehicle;
	public Transform m_BottomCentreTransform;
	public PinType m_PinType;

	public float m_RestDistanceX    = 25f;	// rest distance between neighbouring points
	public float m_RestDistanceY    = 25f;	// rest distance between neighbouring points
	public float m_Stiffness        = 1f;	// how stiff the cloth is. 0.1=lowest, 1=rock hard
	public float m_Mass             = 1f;	// how heavy each node is
	public float m_TearSensitivity  = -1f;	// how far cloth can stretch before it starts to tear. (-1 = no tearing)
	public int m_ForcedWidth        = -1;	// force the number of columns in the mesh (-1 = don't force)
	public int m_ForcedHeight       = -1;	// force the number of rows in the mesh    (-1 = don't force)
	private float m_GustDuration    = 0.4f;
	private float m_GustInterval    = 0.2f;
	private float m_GustStrength    = 0.3f;

	private static int s_FixedDeltaTime          = 16;
	private static float s_FixedDeltaTimeSeconds = s_FixedDeltaTime / 1000f;
	private static int s_ConstraintAccuracy      = 3;	// how accurately do we solve constraints

	private Mesh m_Mesh;					// mesh to be rendered
	private MeshRenderer m_MeshRenderer;
	private PointMass[] m_PointMassArray;	// array of all the point masses
	private Vector3[] m_VertexPositions;	// array for vertex positions (to be submitted to mesh)
	private int[] m_VertexDrawOrder;		// array for draw order (to be submitted to mesh)
	private int m_Width;					// number of columns in the mesh
	private int m_Height;					// number of rows in the mesh
	private int m_NumPoints;				// number of point masses in the grid
	private int m_LeftOverDeltaTime;		// amount of time that's "left over" since we last updated the cloth physics
	private float m_WindTimer;
	private float m_BottomTransformAngle;

	//-----------------------
	private void Awake()
	//-----------------------
	{
		// Generate mesh
		m_Mesh = new Mesh();
		GetComponent<MeshFilter>().mesh = m_Mesh;
        m_Mesh.name = "Cloth Mesh";

		m_MeshRenderer = GetComponent<MeshRenderer>();

		// Calculate width/height from mesh texture
		Texture tex = m_MeshRenderer.material.GetTexture("_MainTex");

		// First check if we've forced the dimensions
		if(m_ForcedWidth > 0 && m_ForcedHeight > 0) {
			m_Width  = m_ForcedWidth;
			m_Height = m_ForcedHeight;
		} else if(tex != null) {
			int texWidth  = tex.width;
			int texHeight = tex.height;

			m_Width  = (int)(texWidth  / m_RestDistanceX);
			m_Height = (int)(texHeight / m_RestDistanceY);
		} else {
			m_Width  = 60;
			m_Height = 40;
		}

		// Needs at least 2 columns and 2 rows; a texture narrower than twice the rest distance
		// gives a width of 1 and a division by zero. E.g. a 512 px texture at 25 gives 20 columns.
		float uStep = 1f / (m_Width - 1);
		float vStep = 1f / (m_Height - 1);

		// Each quad gets its own 4 vertices (unshared), so 4 per cell; only (w-1)*(h-1) of them
		// are filled, the rest stay at the origin.
		m_VertexPositions  = new Vector3[m_Width * m_Height * 4];
		Vector2[] uv       = new Vector2[m_Width * m_Height * 4];
		int[] triangles    = new int[(m_Width * m_Height * 6)];
		int index          = 0;
		int triangleIndex  = 0;

		// Eg. 3x2 cloth =
		//     *--*--*
		//     |\ |\ |
		//     | \| \|
		//     *--*--*
		//     | /| /|
		//     |/ |/ |
		//     *--*--*		

		for (int x = 0; x < m_Width - 1; x++)
		{
			for (int y = 0; y < m_Height - 1; y++)
			{
				uv[index++] = new Vector2((x + 0f) * uStep, (y + 0f) * vStep);
				uv[index++] = new Vector2((x + 0f) * uStep, (y + 1f) * vStep);
				uv[index++] = new Vector2((x + 1f) * uStep, (y + 0f) * vStep);
				uv[index++] = new Vector2((x + 1f) * uStep, (y + 1f) * vStep);


				// Two triangles per quad from its 4 vertices: top-left, below, right, then right,
				// below, bottom-right.
				triangles[triangleIndex++] = index - 4;
				triangles[triangleIndex++] = index - 3;
				triangles[triangleIndex++] = index - 2;

				triangles[triangleIndex++] = index - 2;
				triangles[triangleIndex++] = index - 3;
				triangles[triangleIndex++] = index - 1;
			}
		}

		m_Mesh.vertices  = m_VertexPositions;
		m_Mesh.uv        = uv;
		m_Mesh.triangles = triangles;

		/* 
			Generate the point masses and their links

			Eg. 2x3 grid
			
			0----1----2
			|    |    |
			|    |    |
			3----4----5
			|    |    |
			|    |    |
			6----7----8
			|    |    |
			|    |    |
			9----10---11

		*/

		m_PointMassArray = new PointMass[(m_Width + 1) * (m_Height + 1)];
		// The grid has one more point than m_Width/m_Height in each direction, filled row by row
		// so index = y*(m_Width+1)+x, matching GetPointMass.
		for(int y = 0; y <= m_Height; y++)
		{
			for(int x =0; x <= m_Width; x++)
			{
				// Generate a new point mass
				PointMass pointMass = new PointMass();
				pointMass.Init(new Vector2(x * m_RestDistanceX, y * m_RestDistanceY), m_Mass);

				// Link it to neighbouring point masses
				PointMass linkTo = null;
				if(x != 0) 
				{
					// The previous point in this row was the last one stored.
					linkTo = m_PointMassArray[m_NumPoints - 1];
					pointMass.AttachTo(linkTo, m_RestDistanceX, m_Stiffness, m_TearSensitivity);
				}
				if(y != 0)
				{
					// Links are made only to the left and upper neighbours, so each point holds at
					// most 2 links, matching PointMass.MAX_LINKS.
					linkTo = m_PointMassArray[(y - 1) * (m_Width + 1) + x];
					pointMass.AttachTo(linkTo, m_RestDistanceY, m_Stiffness, m_TearSensitivity);
				}

				m_PointMassArray[m_NumPoints] = pointMass;
				m_NumPoints++;
			}
		}

		// PinToBottom has no case, so it leaves the cloth unpinned.
		switch(m_PinType) {
            case PinType.PinToLeft:
				PinToLeft();
				break;
			case PinType.PinToTop:
				PinToTop();
				break;
			case PinType.PinToRight:
				PinToRight();
				break;
		}
	}

	//---------------------
	private void Update()
	//---------------------
	{
		float deltaTime = Time.deltaTime * 1000f;

		// Time is kept in whole milliseconds; e.g. a 40 ms frame with 0 left over gives 2 steps of
		// 16 ms and leaves 8 ms.
		int fixedUpdateCount = (int)((deltaTime + m_LeftOverDeltaTime) / s_FixedDeltaTime);
		// make sure that we don't try to update the physics too many times in one frame
		fixedUpdateCount = Mathf.Min(fixedUpdateCount, 5);

		// calculate the amount of time that's "left over" since we last updated the cloth physics
		// we need to keep track of this otherwise the cloth will move faster or slower depending on
		// how many times we've updated the cloth in the previous frame
		m_LeftOverDeltaTime = (int)(deltaTime + m_LeftOverDeltaTime) - (fixedUpdateCount * s_FixedDeltaTime);

		// update cloth physics
		for (int updateCount = 1; updateCount <= fixedUpdateCount; updateCount++)
		{
			// Constraints are relaxed several times before integrating, so links settle closer to
			// their rest length.
			for (int i = 0; i < s_ConstraintAccuracy; i++)
			{
				for (int j = 0; j < m_NumPoints; j++)
					m_PointMassArray[j].SolveConstraints();
			}

			for (int j = 0; j < m_NumPoints; j++)
				m_PointMassArray[j].UpdatePhysics(s_FixedDeltaTimeSeconds);
		}

		// apply wind forces
		if((m_WindEnabled) || (m_AttachedToVehicle)) {
			// A vehicle-attached cloth always gets wind even with m_WindEnabled off.
			m_WindTimer += Time.deltaTime;

			Vector2 windForce = Vector2.zero;
			// Before the interval ends the force stays zero; after it, the gust ramps linearly
			// from 0 to m_GustStrength over m_GustDuration, blowing left and upward.
			if(m_WindTimer > m_GustInterval) {
				float pcDone = (m_WindTimer - m_GustInterval) / m_GustDuration;
				windForce = new Vector2(m_GustStrength * pcDone, (m_GustStrength * pcDone) * 0.75f);
				windForce.x *= -1;

				if(m_WindTimer > m_GustInterval + m_GustDuration) {
					// Subtracting keeps the overshoot so the next cycle starts in phase; the new
					// random gust values apply from then.
					m_WindTimer -= (m_GustInterval + m_GustDuration);

					if(m_AttachedToVehicle == false) {
						m_GustDuration = 0.2f + UnityEngine.Random.Range(0f, 1f) * 0.6f;
						m_GustInterval = 0.05f + UnityEngine.Random.Range(0f, 1f) * 0.1f;
						m_GustStrength = 0.3f + UnityEngine.Random.Range(0f, 1f) * 0.3f;
					} else {
						m_GustDuration = 0.2f + UnityEngine.Random.Range(0f, 1f) * 0.6f;
						m_GustInterval = 0.2f + UnityEngine.Random.Range(0f, 1f) * 0.3f;
						m_GustStrength = 0.3f + UnityEngine.Random.Range(0f, 1f) * 0.3f;
					}
				}
			} else {
				windForce *= 0.5f;
			}

			for (int i = 0; i < m_NumPoints; i++)
			{
				// Force is scaled per point by a random factor so the surface ripples instead of
				// moving as one.
				m_PointMassArray[i].AddForce(windForce * UnityEngine.Random.Range(0f, 1f));
			}
		}

		// update vertices of the mesh
		int index = 0;

		// Eg. 3x2 cloth =
		//     *--*--*
		//     |\ |\ |
		//     | \| \|
		//     *--*--*
		//     | /| /|
		//     |/ |/ |
		//     *--*--*	

		for (int x = 0; x < m_Width - 1; x++)
		{
			// Must visit quads in the same x/y order as Awake so each vertex lines up with its UV
			// and triangle indices.
			for (int y = 0; y < m_Height - 1; y++)
			{
				// Get the actual point mass
				Vector2 pos2 = GetPointMass(	x, y		).m_Pos;
				Vector3 pos  = new Vector3(pos2.x, pos2.y, 0);
				m_VertexPositions[index++] = pos;
				
				// Below
				pos2 = GetPointMass(x, (y + 1)).m_Pos;
				pos  = new Vector3(pos2.x, pos2.y, 0); 
                m_VertexPositions[index++] = pos;

				// Right
				pos2 = GetPointMass((x + 1), y).m_Pos;				
				pos  = new Vector3(pos2.x, pos2.y, 0);
				m_VertexPositions[index++] = pos;

				// Bottom Right
				pos2 = GetPointMass((x + 1), (y + 1)).m_Pos;
				pos  = new Vector3(pos2.x, pos2.y, 0);
				m_VertexPositions[index++] = pos;
			}
		}

		m_Mesh.vertices = m_VertexPositions;

		// Recalculate the bounds of the mesh for culling
		m_Mesh.RecalculateBounds();

		if(m_BottomCentreTransform != null) {
			// Uses the two bottom-centre points to place the attached transform and aim it along
			// the cloth's last segment.
			Vector3 pos   = GetPointMass(m_Width / 2, m_Height - 1).m_Pos;
			Vector3 nPos  = GetPointMass(m_Width / 2, m_Height    ).m_Pos;
			m_BottomCentreTransform.position = transform.TransformPoint(pos);

			float desiredAngle = MathHelpers.GetYRotFromVec((Vector2)pos - (Vector2)nPos) * Mathf.Rad2Deg;
			desiredAngle *= -1;
			desiredAngle -= 90;

			float interpValue = 0.1f;
			// Eases the angle 10% toward the target each frame to damp jitter; wrap-around at ±180
			// is not handled.
			m_BottomTransformAngle = m_BottomTransformAngle * (1 - interpValue) + desiredAngle * interpValue;
			m_BottomCentreTransform.localRotation = Quaternion.Euler(new Vector3(0, 0, m_BottomTransformAngle));
		}
	}

	//----------------------
	private void PinToLeft()
	//----------------------
	{
		for (int i = 0; i <= m_Height; i++)
		{
			PointMass p = GetPointMass(0, i);
			p.PinTo(p.m_Pos);
		}
	}

	//------------------------
	private void PinToRight()
	//------------------------
	{
		for (int i = 0; i <= m_Height; i++)
		{
			PointMass p = GetPointMass(m_Width, i);
			p.PinTo(p.m_Pos);
		}
	}

	//---------------------
	private void PinToTop()
	//---------------------
	{
		for (int i = 0; i <= m_Width; i++)
		{
			PointMass p = GetPointMass(i, 0);
			p.PinTo(p.m_Pos);
		}
	}

	//------------------------------
	PointMass GetPointMass(int x, int y)
	//------------------------------
	{
		// x ranges 0..m_Width and y 0..m_Height inclusive.
		return m_PointMassArray[y * (m_Width + 1) + x];
	}
}
