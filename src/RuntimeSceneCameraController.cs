/*
 * Drives the scene camera with Alt plus mouse buttons: middle pans, left orbits around a pivot,
 * right dollies, and the scroll wheel dollies while over the viewport. Each frame it first sizes
 * both cameras to the layout's camera viewport, then, when controllable and the main window is
 * active, starts at most one mode, applies it, and ends it once Alt or that button is released.
 * StartTranslatingCamera and StopTranslatingCamera call InteractTools.AddLock and RemoveLock
 * around a mode, and RuntimeObjectSelection stops picking while InteractTools.Locked is set.
 * FrameSelection moves the camera back from the active object, and static helpers convert between
 * world distances and pixel sizes.
 */
using UnityEngine;

public class RuntimeSceneCameraController : MonoBehaviour {

	/// <summary>
	/// Assigned in Start; before that, Instance looks up the GameObject named "SceneInput".
	/// </summary>
	static RuntimeSceneCameraController _instance;
	[SerializeField] Camera m_camera;
	[SerializeField] Camera m_widgetCamera;

	[SerializeField] bool m_controllable = true;
	[SerializeField] float m_orbitSpeed = 2f;
	[SerializeField] float m_panSpeed = 0.01f;
	[SerializeField] float m_dollySpeed = 0.1f;

	/// <summary>
	/// Camera-to-pivot distance; pan and dolly steps scale with a tenth of it, so motion speeds up
	/// farther from the pivot.
	/// </summary>
	float m_focusDistance = 10;
	Vector3 m_pivotPosition;

	CameraTranslation m_translation = CameraTranslation.None;
	Vector3 m_cameraTranslationStartPosition = Vector3.zero;
	Vector3 m_mousePositionTranslationStart = Vector3.zero;
	Vector3 m_cameraForwardTranslationStart = Vector3.zero;
	/// <summary>
	/// Accumulated over every orbit and never reset, then applied on top of m_startRotation from
	/// Start, so an orbit resumes from the total angles so far rather than the current rotation.
	/// </summary>
	Vector2 m_orbitRotation = Vector2.zero;
	Vector2 m_mouseAxis = Vector2.zero;
	/// <summary>
	/// Dolly reads only the change since the previous frame, by storing m_mouseAxis here after each
	/// step.
	/// </summary>
	Vector2 m_mouseAxisTranslationStart = Vector2.zero;

	Quaternion m_startRotation;
	
	enum CameraTranslation { None, Pan, Dolly, Orbit };

	public static RuntimeSceneCameraController Instance {
		get {
			if ( _instance == null )
				_instance = GameObject.Find("SceneInput").GetComponent<RuntimeSceneCameraController>();
			return _instance;
		}
	}

	public static Camera SceneCamera {
		get {return Instance.m_camera;}
	}

	//get how many pixels it takes to draw an object at a given worldspace position
	public static float GetPixelSize(Vector3 worldPosition) {
		// Computes (Screen.height / 2) × distance × tan(fov / 2), with integer halving of the
		// height. Example: height 600, distance 10, fov 60 gives 300 × 10 × 0.577 ≈ 1732.
		return ( (Screen.height / 2) * (Vector3.Distance(worldPosition, Instance.m_camera.transform.position)) * Mathf.Tan(Instance.m_camera.fieldOfView/2 * Mathf.PI/180) );
	}

	//get what the worldscale should be for a given object with 'pixelSize' at 'worldPosition' in order for the object to not seem resized
	public static float GetWorldScaleFromPixels(Vector3 worldPosition, float pixelSize) {
		float dist = Vector3.Distance(SceneCamera.transform.position, worldPosition );
		// Projects through Camera.main while the depth is measured from SceneCamera; the result is
		// the world length spanned by pixelSize pixels at that depth at screen centre.
		Vector3 p1 = Camera.main.ScreenToWorldPoint(new Vector3(Screen.width/2, Screen.height/2, dist));
		Vector3 p2 = Camera.main.ScreenToWorldPoint(new Vector3(Screen.width/2, (Screen.height/2) + pixelSize, dist));
		return Vector3.Distance(p1, p2);
	}

	public static float GetAbsolutePixelSize(Vector3 worldPosition) {
		// Same formula as GetPixelSize but with the monitor height from Screen.currentResolution
		// instead of the window height.
		return ( (Screen.currentResolution.height / 2) * (Vector3.Distance(worldPosition, Instance.m_camera.transform.position)) * Mathf.Tan(Instance.m_camera.fieldOfView/2 * Mathf.PI/180) );
	}


	public static float FocusDistance {
		get { return Instance.m_focusDistance; }
	}

	public bool Controllable {
		get {return m_controllable;}
		set {m_controllable = value;}
	}

	public bool Translating {
		get { return (m_translation != CameraTranslation.None); }
	}

	void Start() {
		// Pivot starts m_focusDistance (10) units ahead of the camera.
		m_pivotPosition = transform.position + (transform.forward * m_focusDistance); //forwardPos
		_instance = this;
		m_startRotation = transform.rotation;
	}

	void Update() {
		// Runs before the controllable check, so the viewport follows the layout even when input
		// is ignored.
		m_camera.pixelRect = FlowApplication.LayoutManager.CameraViewportRect;
		m_widgetCamera.pixelRect = FlowApplication.LayoutManager.CameraViewportRect;

		if (!m_controllable || FlowApplication.LayoutManager.ActiveWindow != LayoutManager.ActiveWindowTypes.Main)
			return;

		//start translation
		if ( m_translation == CameraTranslation.None &&
		     Input.GetKey(KeyCode.LeftAlt) &&
		     Input.GetMouseButton(2) ) {

			// Later checks require m_translation to still be None, so with several buttons held
			// middle wins, then left, then right.
			StartTranslatingCamera();
			m_translation = CameraTranslation.Pan;
		}

		if ( m_translation == CameraTranslation.None &&
		     Input.GetKey(KeyCode.LeftAlt) &&
		     Input.GetMouseButton(0) ) {
		
			StartTranslatingCamera();
			m_translation = CameraTranslation.Orbit;
		}
		
		if ( m_translation == CameraTranslation.None &&
		     Input.GetKey(KeyCode.LeftAlt) &&
		     Input.GetMouseButton(1) ) {
		
			StartTranslatingCamera();
			m_translation = CameraTranslation.Dolly;
		}


		//doing
		switch(m_translation) {
			case CameraTranslation.Pan:
				// Offset is start minus current mouse position, scaled by m_focusDistance × 0.1 ×
				// m_panSpeed, rotated by the starting orientation and flipped when the camera is
				// upside down. Example: focus 10, speed 0.01, mouse moved 100 px right gives −1
				// unit along camera right.
				transform.position = m_cameraTranslationStartPosition + ( Quaternion.LookRotation(m_cameraForwardTranslationStart) * (((m_focusDistance  * 0.1f) * (m_mousePositionTranslationStart - Input.mousePosition)) * m_panSpeed * ( 	Vector3.Dot(transform.up, Vector3.up) < 0 ? -1:1)) );
				// Pivot moves with the camera, keeping the focus distance unchanged.
				m_pivotPosition = transform.position + (transform.forward * m_focusDistance);

				if ( !Input.GetKey(KeyCode.LeftAlt) || !Input.GetMouseButton(2))
					StopTranslatingCamera();
				break;

			case CameraTranslation.Orbit:
				m_orbitRotation.x += Input.GetAxis("Mouse X");
				m_orbitRotation.y -= Input.GetAxis("Mouse Y");

				// Accumulated axes times m_orbitSpeed give degrees applied before m_startRotation;
				// the camera then sits m_focusDistance behind the pivot along that rotation.
				Quaternion rot = Quaternion.Euler(m_orbitRotation.y * m_orbitSpeed, m_orbitRotation.x * m_orbitSpeed, 0) * m_startRotation;
				
				transform.position = ( rot * new Vector3(0, 0, -m_focusDistance) ) + m_pivotPosition;
				transform.rotation = rot;

				if ( !Input.GetKey(KeyCode.LeftAlt) || !Input.GetMouseButton(0))
					StopTranslatingCamera();
				break;

			case CameraTranslation.Dolly:
				
				m_mouseAxis.x += Input.GetAxis("Mouse X");
				m_mouseAxis.y -= Input.GetAxis("Mouse Y");

				// Sum of horizontal and inverted vertical movement since the previous frame.
				float moveDirection = ( (m_mouseAxis.x - m_mouseAxisTranslationStart.x) + (m_mouseAxis.y - m_mouseAxisTranslationStart.y) );
				
				m_mouseAxisTranslationStart = m_mouseAxis;

				// Forward steps are scaled by Clamp01 of the distance to the pivot, so they slow
				// within 1 unit of it; backward steps are not. Example: focus 10, delta 2, speed
				// 0.1 gives 0.2 units before that factor.
				moveDirection = moveDirection > 0? ( ( (m_focusDistance  * 0.1f) * moveDirection ) * Mathf.Clamp01(Vector3.Distance(transform.position, m_pivotPosition)) ) * m_dollySpeed : ( ( (m_focusDistance  * 0.1f) * moveDirection ) * m_dollySpeed );
				transform.position = transform.position + (transform.forward * moveDirection);

				// Pivot stays fixed; the focus distance is re-measured.
				m_focusDistance = Vector3.Distance(transform.position, m_pivotPosition);

				if ( !Input.GetKey(KeyCode.LeftAlt) || !Input.GetMouseButton(1))
					StopTranslatingCamera();
				break;
		}

		
		if ( Input.GetAxis("Mouse ScrollWheel") != 0 ) {
		    if( FlowApplication.LayoutManager.CameraViewportRect.Contains( Input.mousePosition ) ) {
    			// Independent of Alt and the current mode; moves axis × m_dollySpeed × 40 forward,
    			// leaving the pivot in place.
    			transform.position = transform.position + (transform.forward * Input.GetAxis("Mouse ScrollWheel") * m_dollySpeed * 40);
    			m_focusDistance = Vector3.Distance(transform.position, m_pivotPosition);
		    }
		}

	}

	private void StartTranslatingCamera() {

		// Zeroed so dolly deltas start fresh; orbit angles are not reset here.
		m_mouseAxis = Vector2.zero;
		m_cameraTranslationStartPosition = transform.position;
		m_mousePositionTranslationStart = Input.mousePosition;
		m_cameraForwardTranslationStart = transform.forward;
		m_mouseAxisTranslationStart = m_mouseAxis;

		// Held until StopTranslatingCamera, which the active mode calls on release.
		InteractTools.AddLock();
	}

	private void StopTranslatingCamera() {
		m_translation = CameraTranslation.None;
		InteractTools.RemoveLock();
	}

	public void FrameSelection() {

		// Keeps the camera orientation and backs off 1.5 × the renderer bounds diagonal, e.g. size
		// (2,2,1) gives 4.5 units; without a renderer it uses overrideFrameDistance, or 2 when
		// that is zero.
		if ( RuntimeObjectSelection.ActiveObject ) {
			Transform target = RuntimeObjectSelection.ActiveObject.transform;
			if ( target.renderer ) {
				Bounds b = target.renderer.bounds;
				transform.position = target.transform.position - (transform.forward * ( b.size.magnitude * 1.5f ) );
				m_pivotPosition = target.transform.position;
				m_focusDistance = Vector3.Distance(transform.position, m_pivotPosition);
			} else {
				transform.position = target.transform.position - (transform.forward * ( RuntimeObjectSelection.ActiveObject.overrideFrameDistance != 0? RuntimeObjectSelection.ActiveObject.overrideFrameDistance : 2 )  );
				m_pivotPosition = target.transform.position;
				m_focusDistance = Vector3.Distance(transform.position, m_pivotPosition);
			}
		}
	}
}
