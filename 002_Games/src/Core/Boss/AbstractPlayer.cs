/*
 * Runs a battle character that idles by swapping two poses, lunges forward, plays one of three
 * attacks picked by the stored gem count, then returns and idles again. SetUp fills the name label
 * and the current-user marker. ConfirmPosition must run before Attack, because Attack tweens back
 * to the position it saved. SaveAttack records a charge and lights that many gem icons; Attack
 * spends the charge through ResetPower. The shared canAnimate flag lets Attack, Win and FadeOut
 * stop the idle loop. FadeOut drives UpdateFade and UpdateText by name through iTween update
 * callbacks.
 */
using System.Collections;
using Monster.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Core.Boss
{
    public abstract class AbstractPlayer : MonoBehaviour
    {
        #region serialized fields
        [SerializeField]
        private Image currentUserIcon;

        [SerializeField]
        private Explosion explosion;

        [SerializeField]
        private Text playerName;

        [SerializeField]
        private Image[] gems;
        
        [SerializeField]
        protected GameObject pose1;

        [SerializeField]
        protected GameObject pose2;

        [SerializeField]
        protected GameObject fightPose;

        [SerializeField]
        protected GameObject winPose;
        #endregion

        /// <summary>
        /// Set only in SetUp from the caller's value; other code can read it but not change it.
        /// </summary>
        public string token
        {
            get; private set;
        }

        /// <summary>
        /// Charge level stored by SaveAttack and zeroed by SetUp and ResetPower. Attack maps 1 to
        /// Attack1, 2 to Attack2, and every other value, including 0 or 5, to Attack3.
        /// </summary>
        public int gemcount
        {
            get; private set;
        }

        /// <summary>
        /// Sprite-name suffixes for the four battle poses. Subclasses index their per-pose image
        /// arrays by the same positions, so those arrays need at least four entries.
        /// </summary>
        protected readonly string[] types = { "battle01", "battle02", "atk", "raise" };

        /// <summary>
        /// Resources-relative root for every asset path, e.g. weapon "axe" gives the prefab path
        /// "Boss/Player/Prefabs/axe".
        /// </summary>
        protected const string directory = "Boss/Player/";
        /// <summary>
        /// Attack, Win and FadeOut clear this to end the BattleAnimate loop; BattleAnimate sets it
        /// back to true when it is restarted.
        /// </summary>
        protected bool canAnimate = true;

        /// <summary>
        /// Home position saved by ConfirmPosition. If ConfirmPosition was never called, this stays
        /// at its default (0,0) and Attack tweens the player back to the origin.
        /// </summary>
        private Vector2 normalPos;
        /// <summary>
        /// Absolute target of the lunge, not an offset from normalPos.
        /// </summary>
        private Vector2 fightPos = new Vector2(0.08f, -0.08f);

        /// <summary>
        /// Loads the prefab named by the weapon and instantiates it under parent. Resources.Load
        /// returns null for an unknown name, and Instantiate then throws.
        /// </summary>
        public static AbstractPlayer GetPlayer(string weapon, Transform parent)
        {
            return UnityEngine.Object.Instantiate(Resources.Load<AbstractPlayer>(directory + "Prefabs/" + weapon), parent);
        }

        /// <summary>
        /// The base class uses only name, token and isUser; the other parameters are for subclasses
        /// to load appearance and to place attack effects. Overrides call this first so that
        /// gemcount starts at zero.
        /// </summary>
        public virtual void SetUp(string name, string token, bool isUser, string skinColor, string clothesColor, string eyeType, string hatType, string hatColor,
            string weapon, string shieldLevel, Transform monster, World world, bool isBoss)
        {
            gemcount = 0;
            this.token = token;
            playerName.text = name;
            playerName.gameObject.SetActive(true);
            currentUserIcon.gameObject.SetActive(isUser);
        }

        public void ConfirmPosition()
        {
            normalPos = this.transform.position;
        }

        /// <summary>
        /// Each cycle shows pose2 for 0.5s, then pose1 for 0.5s. The check between the two halves
        /// ends the loop early, so the swap back cannot overwrite a pose that Attack, Win or
        /// FadeOut set during the wait.
        /// </summary>
        public IEnumerator BattleAnimate()
        {
            canAnimate = true;

            while (canAnimate)
            {
                pose1.SetActive(false);
                pose2.SetActive(true);

                yield return new WaitForSeconds(0.5f);

                if (!canAnimate)
                {
                    yield break;
                }

                pose1.SetActive(true);
                pose2.SetActive(false);

                yield return new WaitForSeconds(0.5f);
            }
        }

        /// <summary>
        /// Stops idling, lunges to fightPos over 0.5s, plays the attack for the current charge,
        /// clears the gems, waits 0.1s, returns over 0.5s, then idles. With a 0.8s attack the whole
        /// call takes about 1.9s.
        /// </summary>
        public virtual IEnumerator Attack()
        {
            canAnimate = false;
            pose1.SetActive(true);
            pose2.SetActive(false);
            iTween.MoveTo(gameObject, fightPos, 0.5f);

            yield return new WaitForSeconds(0.5f);

            if (gemcount == 1)
            {
                yield return Attack1();
            }
            else if (gemcount == 2)
            {
                yield return Attack2();
            }
            else
            {
                yield return Attack3();
            }

            // Gems are cleared only after the attack, so they stay visible while it plays.
            ResetPower();

            yield return new WaitForSeconds(0.1f);

            iTween.MoveTo(gameObject, normalPos, 0.5f);

            yield return new WaitForSeconds(0.5f);

            // Started rather than yielded, so whatever awaits Attack resumes while the idle loop
            // keeps running on this component.
            StartCoroutine(BattleAnimate());
        }

        /// <summary>
        /// Lights the first gemcount icons, capped at the array length; e.g. a count of 5 with
        /// three icons lights all three. Icons that are already lit past the new count stay lit;
        /// only ResetPower clears them.
        /// </summary>
        public void SaveAttack(int gemcount)
        {
            this.gemcount = gemcount;

            for (var a = 0; a < gemcount && a < gems.Length; a++)
            {
                gems[a].gameObject.SetActive(true);
            }
        }

        public void ResetPower()
        {
            for (var a = 0; a < gems.Length; a++)
            {
                gems[a].gameObject.SetActive(false);
            }

            gemcount = 0;
        }

        /// <summary>
        /// Passes false so the explosion object is kept and can play again on the next hit.
        /// </summary>
        public void Damage()
        {
            StartCoroutine(explosion.Explode(false));
        }

        /// <summary>
        /// Ends the idle loop and leaves winPose as the only visible pose.
        /// </summary>
        public void Win()
        {
            canAnimate = false;
            winPose.SetActive(true);
            pose1.SetActive(false);
            pose2.SetActive(false);
        }

        /// <summary>
        /// Fades in two stages: over 2s the pose1 images, the user icon and the charged gems go
        /// from white to clear, then over 0.5s the name goes from black to clear, 2.5s in all.
        /// iTween calls the callbacks by their string names, so those names and their Color
        /// parameter must stay as they are.
        /// </summary>
        public IEnumerator FadeOut()
        {
            canAnimate = false;
            pose1.SetActive(true);
            pose2.SetActive(false);

            iTween.ValueTo(this.gameObject, iTween.Hash("from", Color.white, "to", Color.clear, "time", 2, "onupdate", "UpdateFade", "onupdatetarget", this.gameObject));

            yield return new WaitForSeconds(2);

            iTween.ValueTo(this.gameObject, iTween.Hash("from", Color.black, "to", Color.clear, "time", 0.5f, "onupdate", "UpdateText",
                "onupdatetarget", this.gameObject));

            yield return new WaitForSeconds(0.5f);
        }

        private void UpdateFade(Color color)
        {
            // Only images under pose1 are faded, which is why FadeOut makes pose1 the visible pose
            // first.
            var imgs = pose1.GetComponentsInChildren<Image>();

            for (var a = 0; a < imgs.Length; a++)
            {
                imgs[a].color = color;
            }

            currentUserIcon.color = color;

            // Colours only the charged gems that have an icon in the gem array.
            for(var i = 0; i < gemcount && i < gems.Length; i++)
            {
                gems[i].color = color;
            }
        }

        private void UpdateText(Color color)
        {
            playerName.color = color;
        }

        /// <summary>
        /// Subclass attack animations. Attack waits for each one to finish before it clears the
        /// gems and moves back.
        /// </summary>
        protected abstract IEnumerator Attack1();

        protected abstract IEnumerator Attack2();

        protected abstract IEnumerator Attack3();
    }
}
