using Assets.Scripts.PlayerRelated.Control;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.PlayerRelated
{
	public class Cursor : MonoBehaviour
	{
		[SerializeField]
		private RectTransform cursor;

		[Header("Input")]
		[SerializeField]
		private PlayerInput input;

		[SerializeField]
		private Transform controlPivot;

		private Color lerpedColor;

		[Header("Image")]
		public Image imageRef;

		[Header("Settings")]
		[Range(10, 1000)]
		public float Speed = 10;

		[Header("Pivots")]
		//The pivot value for the probe at maximum tension.
		//This value represents a point in object-space (the pivot).
		//The pivot is the focal point of all object rotations. The closer you are to 0, the farther from the image the pivot is.
		[SerializeField]
		private float maxPivot = -6.75f;

		[SerializeField]
		private float worldRadiusRingValue = 7.4f;

		[Header("Colors")]
		public Color baseColor = Color.white;

		public Color tensionColor = Color.red;

		void Update()
		{
			PivotControl();
			RotateControl();
		}

		void PivotControl()
		{
			Vector2 viewPortPoint = Camera.main.WorldToScreenPoint(controlPivot.position);
			// Projects a point worldRadiusRingValue above the pivot to turn the ring radius into
			// screen pixels.
			Vector3 probeTransformVector = new Vector3(controlPivot.position.x, controlPivot.position.y + worldRadiusRingValue, 0);

			probeTransformVector = Camera.main.WorldToScreenPoint(probeTransformVector);

			Vector2 currentMousePos = Input.mousePosition;
			float currentDistance = Vector2.Distance(viewPortPoint, currentMousePos);
			float distanceToRingControl = probeTransformVector.y - viewPortPoint.y;

			// Avoids dividing by zero when the ring projects to no height.
			if (distanceToRingControl == 0)
			{
				return;
			}

			// Tension is 0 at the pivot and 1 at or beyond the ring. For example, the mouse 50 px
			// out with a 100 px ring gives 0.5 and, with the default, a pivot of -3.375.
			float distanceTension = currentDistance / distanceToRingControl;
			distanceTension = Mathf.Clamp(distanceTension, 0, 1);

			float finalPivot = maxPivot * distanceTension;

			if (finalPivot < maxPivot)
			{
				finalPivot = maxPivot;
			}

			//changing color
			lerpedColor = Color.Lerp(baseColor, tensionColor, distanceTension);	// Lerp the new color.
			imageRef.color = lerpedColor;												// Set the final color.

			cursor.pivot = new Vector2(cursor.pivot.x, finalPivot);
		}

		void RotateControl()
		{
			// Zero input keeps the last rotation.
			if (input.CurrentDirection != Vector2.zero)
			{
				// Atan2(x, y) measures clockwise from +y, and it is negated for Unity's
				// counterclockwise z. For example, (1,0) gives 90, so z is -90.
				float angle = Mathf.Atan2(input.CurrentDirection.x, input.CurrentDirection.y) * Mathf.Rad2Deg;
				cursor.eulerAngles = new Vector3(0, 0, angle * -1);
			}
		}
	}
}
