/*
 * Points an indicator toward a target sent by NetworkCompas, and runs only on the local player's
 * object. Each frame the displayed target eases toward the latest one by targetLerp times the
 * frame time, and the indicator turns toward it. The compass image is hidden once the player is
 * within worldRadiusRingValue units of that target.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking ;

namespace Assets.Scripts.PlayerRelated.Compass {
    public class CompasDisplay : MonoBehaviour {

        [SerializeField] RectTransform topPlayerIndicator;
        [SerializeField] NetworkIdentity nid;
        [SerializeField] Image compasImage;
        [SerializeField] Transform selfTransform;
        [SerializeField] float targetLerp;
        public float worldRadiusRingValue = 10.0f;

        Vector2 enemyTarget;
        Vector2 currentTarget;

        void Update() {
            if(!nid.isLocalPlayer)
                return;

            CheckOnProximity(); 
            currentTarget = Vector2.Lerp (currentTarget, enemyTarget, targetLerp * Time.deltaTime);
            Rotate();
        }

        private void CheckOnProximity()
        {
            float distanceToTarget = Vector2.Distance(selfTransform.position, currentTarget);
            compasImage.enabled = distanceToTarget > worldRadiusRingValue;
        }

        public void UpdateCompas(Vector2 target, uint targetID) {
            enemyTarget = target;
            // Disables this component, which stops Update, and hides the indicator when the target
            // id is this player's own.
            this.enabled = targetID != nid.netId.Value;
            topPlayerIndicator.gameObject.SetActive(this.enabled);
        }

        void Rotate() {
            Vector2 from = selfTransform.position;
            Vector2 to = currentTarget;
            Vector2 dir = to - from;

            // Atan2(x, y) measures the angle clockwise from up. It is negated because a positive z
            // rotation turns counterclockwise. Example: a target directly to the right gives 90
            // degrees and a z angle of -90.
            float rot = Mathf.Atan2(dir.x, dir.y) * Mathf.Rad2Deg;
            topPlayerIndicator.eulerAngles = new Vector3(0f, 0f, (-1) * rot);
        }
    }
}
