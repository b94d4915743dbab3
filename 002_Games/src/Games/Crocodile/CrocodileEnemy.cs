/*
 * Plays the attack of a crocodile whose ray the player has crossed. A beam stretches out and then
 * collapses onto a target point, while a particle stream's length and end burst follow the signed
 * distance to the player. The player starts both coroutines together.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Games.Crocodile
{
    public class CrocodileEnemy : MonoBehaviour
    {
        [SerializeField] private GameObject beam;
        [SerializeField] private ParticleSystem particle;
        [SerializeField] private ParticleSystem endParticle;

        /// <summary>
        /// The beam moves down its local y by half of |dis| while scaling to |dis| / 2.5 over 1.4
        /// s; dis = -4 moves it 2 and scales it to 1.6. It then shrinks into playerPos and is
        /// reset.
        /// </summary>
        public IEnumerator ShootBeam(Vector3 playerPos, float dis)
        {
            this.beam.SetActive(true);

            var halfPoint = dis / 2;
            var scalePoint = dis / 2.5f;
            this.beam.transform.localPosition = new Vector3(0, 0.25f, 0);

            iTween.MoveBy(this.beam, new Vector3(0, -Mathf.Abs(halfPoint), 0), 1.4f);
            iTween.ScaleTo(this.beam, new Vector3(0.2f, Mathf.Abs(scalePoint), 0.2f), 1.4f);

            yield return new WaitForSeconds(1.4f);

            iTween.ScaleTo(this.beam, new Vector3(0, 0, 0), 0.5f);
            iTween.MoveTo(this.beam, playerPos, 0.5f);

            yield return new WaitForSeconds(0.6f);

            this.beam.SetActive(false);
            this.beam.transform.localPosition = new Vector3(0, 0.25f, 0);
        }

        /// <summary>
        /// Lifetime is |dis| / 6. The end burst stops 0.5 short of playerPos on the crocodile's
        /// side of the travel axis; dis = 3 with isX puts it at playerPos.x - 0.5.
        /// </summary>
        public IEnumerator ShootParticle(Vector3 playerPos, bool isX, float dis)
        {
            particle.gameObject.SetActive(true);

            var halfPoint = dis / 6;
            particle.startLifetime = Mathf.Abs(halfPoint);

            this.endParticle.transform.position = new Vector3(
                isX ? playerPos.x + (halfPoint > 0 ? -0.5f : 0.5f) : playerPos.x,
                this.particle.transform.position.y,
                isX ? playerPos.z : playerPos.z + (halfPoint > 0 ? -0.5f : 0.5f)
            );

            yield return new WaitForSeconds(0.3f);

            this.endParticle.gameObject.SetActive(true);

            yield return new WaitForSeconds(1.2f);

            this.endParticle.gameObject.SetActive(false);
            particle.gameObject.SetActive(false);
        }
    }
}
