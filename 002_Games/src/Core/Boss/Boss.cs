/*
 * Plays the enemy's on-screen sequences in a battle: entry, idle loop, attacks, and the death of
 * either the enemy or the player. SetBoss supplies the sprites and, for a boss, a fixed position
 * and size, and it must run before Entry, which starts the two-frame idle loop. Callers yield on
 * the public coroutines. The helper effects run as separate coroutines or iTween tweens, whose
 * callbacks reach the private Update methods and OnStarFinish by name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Monster.Utils;

namespace Core.Boss
{
    public class Boss : MonoBehaviour
    {
        [SerializeField] private RectTransform rectTransform;
        [SerializeField] private GameObject stage;
        [SerializeField] private Image normalImage,
            attackImage;
        [SerializeField] private Image[] damageFrames;
        [SerializeField] private Image damageScreen;
        [SerializeField] private Image deadImage;
        [SerializeField] private Image finalWhite;
        [SerializeField] private GameObject[] finalStars;

        private Sprite[] normalImages;

        private bool isBoss;
        

        /// <summary>
        /// normal must hold at least two sprites, because Animate alternates indices 0 and 1. Only
        /// a boss is moved and resized; other enemies keep their existing layout.
        /// </summary>
        public void SetBoss(World world, bool isBoss, Sprite[] normal, Sprite attack, Sprite dead)
        {
            this.isBoss = isBoss;
            normalImage.sprite = normal[0];
            normalImages = normal;
            attackImage.sprite = attack;
            deadImage.sprite = dead;

            if (isBoss)
            {
                // Robot world bosses sit at x -130 and others at x -265, both at y 155.
                transform.localPosition = new Vector2(world == World.RobotWorld ? -130 : -265, 155);
                rectTransform.sizeDelta = new Vector2(480, 480);
            }
        }

        /// <summary>
        /// Drops the enemy from five units above its place with a one-second bounce. The sound
        /// plays at 0.3 s, the music at 0.6 s, and the idle loop starts at 1.0 s, when the drop has
        /// ended.
        /// </summary>
        public IEnumerator Entry()
        {
            Vector3 oldPos = transform.position;
            transform.position = new Vector2(oldPos.x, oldPos.y + 5);
            gameObject.SetActive(true);
            iTween.MoveTo(gameObject, iTween.Hash("position", oldPos, "time", 1f, "easetype", iTween.EaseType.easeOutBounce));
            yield return new WaitForSeconds(0.3f);
            AudioManager.Instance.PlaySE(Const.AudioName.SE_MONSTER_APPEAR);
            yield return new WaitForSeconds(0.3f);
            if (isBoss)
            {
                AudioManager.Instance.PlayBGM(Const.AudioName.BGM_BOSS, 0);
            }
            else
            {
                AudioManager.Instance.PlayBGM(Const.AudioName.BGM_BATTLE, 0);
            }

            yield return new WaitForSeconds(0.4f);
            StartCoroutine(Animate());
        }

        /// <summary>
        /// Swaps frames every 0.5 s until the coroutine is stopped or the object is deactivated.
        /// </summary>
        private IEnumerator Animate()
        {
            while (true)
            {
                normalImage.sprite = normalImages[0];    
                yield return new WaitForSeconds(0.5f);
                normalImage.sprite = normalImages[1];
                yield return new WaitForSeconds(0.5f);
            }
        }

        /// <summary>
        /// Two strikes, each showing the attack sprite for 0.5 s and then calling playerAnimation;
        /// only the first starts the stage shake and the damage flash. The caller resumes after 1.5
        /// s while those 1.8 s effects are still running.
        /// </summary>
        public IEnumerator Attack(Action playerAnimation)
        {
            AudioManager.Instance.PlaySE(Const.AudioName.SE_ATTACK_MONSTER);
            normalImage.enabled = false;
            attackImage.enabled = true;
            yield return new WaitForSeconds(0.5f);
            normalImage.enabled = true;
            attackImage.enabled = false;
            playerAnimation();
            StartCoroutine(ShakeStage());
            StartCoroutine(FlashDamage());
            yield return new WaitForSeconds(0.5f);
            normalImage.enabled = false;
            attackImage.enabled = true;
            yield return new WaitForSeconds(0.5f);
            normalImage.enabled = true;
            attackImage.enabled = false;
            playerAnimation();
        }

        /// <summary>
        /// Nine 0.2 s back-and-forth moves, 1.8 s in all, ending where it began.
        /// </summary>
        private IEnumerator ShakeStage()
        {
            for (int i = 0; i < 9; i++)
            {
                iTween.MoveBy(stage, iTween.Hash("x", 0.1f, "time", 0.1f));
                yield return new WaitForSeconds(0.1f);
                iTween.MoveBy(stage, iTween.Hash("x", -0.1f, "time", 0.1f));
                yield return new WaitForSeconds(0.1f);
            }
        }

        /// <summary>
        /// Three 0.6 s pulses. iTween calls UpdateDamageFrame by name with each interpolated color,
        /// so renaming that method silently stops the flash.
        /// </summary>
        private IEnumerator FlashDamage()
        {
            for (int i = 0; i < 3; i++)
            {
                iTween.ValueTo(gameObject, iTween.Hash(
                    "from", Color.clear,
                    "to", Color.white,
                    "time", 0.3,
                    "onupdate", "UpdateDamageFrame",
                    "onupdatetarget", gameObject));
                
                yield return new WaitForSeconds(0.3f);
                
                iTween.ValueTo(gameObject, iTween.Hash(
                    "from", Color.white,
                    "to", Color.clear,
                    "time", 0.3,
                    "onupdate", "UpdateDamageFrame",
                    "onupdatetarget", gameObject));
                
                yield return new WaitForSeconds(0.3f);
            }
        }

        /// <summary>
        /// Four vertical bounces, with a 0.2 s pause after the second and fourth, take 1.2 s. The
        /// shake covers only the star launch, because FinalExplosion returns once its white fade
        /// has started. The dead sprite then shows for 3 s and fades over 2 s with a 1 s shake, and
        /// the coroutine ends as the fade finishes.
        /// </summary>
        public IEnumerator StartDeadAnimation()
        {
            AudioManager.Instance.PlaySE(Const.AudioName.SE_MONSTER_DISAPPEAR);
            for (int i = 0; i < 4; i++)
            {
                iTween.MoveBy(gameObject, iTween.Hash("y", 0.4f, "time", 0.1f));
                yield return new WaitForSeconds(0.1f);
                iTween.MoveBy(gameObject, iTween.Hash("y", -0.4f, "time", 0.1f));
                yield return new WaitForSeconds(0.1f);

                if (i % 2 == 1) yield return new WaitForSeconds(0.2f);
            }

            Coroutine shake = StartCoroutine(Shake());
            yield return FinalExplosion();
            StopCoroutine(shake);
            
            normalImage.enabled = false;
            deadImage.gameObject.SetActive(true);
            yield return new WaitForSeconds(3f);
            iTween.ValueTo(gameObject, iTween.Hash(
                    "from", Color.white,
                    "to", Color.clear,
                    "time", 2,
                    "onupdate", "UpdateBoss",
                    "onupdatetarget", gameObject));
            
            shake = StartCoroutine(Shake());
            yield return new WaitForSeconds(1f);
            StopCoroutine(shake);
            yield return new WaitForSeconds(1f);
        }

        /// <summary>
        /// Same bounce as StartDeadAnimation, then the two-strike attack without the damage flash,
        /// ending with the explosion while the enemy stays visible.
        /// </summary>
        public IEnumerator StartPlayerDeadAnimation(Action playerAnimation)
        {
            for (int i = 0; i < 4; i++)
            {
                iTween.MoveBy(gameObject, iTween.Hash("y", 0.4f, "time", 0.1f));
                yield return new WaitForSeconds(0.1f);
                iTween.MoveBy(gameObject, iTween.Hash("y", -0.4f, "time", 0.1f));
                yield return new WaitForSeconds(0.1f);

                if (i % 2 == 1) yield return new WaitForSeconds(0.2f);
            }

            AudioManager.Instance.PlaySE(Const.AudioName.SE_ATTACK_MONSTER);
            normalImage.enabled = false;
            attackImage.enabled = true;
            yield return new WaitForSeconds(0.5f);
            normalImage.enabled = true;
            attackImage.enabled = false;
            playerAnimation();
            StartCoroutine(ShakeStage());
            yield return new WaitForSeconds(0.5f);
            normalImage.enabled = false;
            attackImage.enabled = true;
            yield return new WaitForSeconds(0.5f);
            normalImage.enabled = true;
            attackImage.enabled = false;
            playerAnimation();
            yield return FinalExplosion();
        }

        /// <summary>
        /// Endless, so callers must stop it with StopCoroutine.
        /// </summary>
        private IEnumerator Shake()
        {
            while (true)
            {
                iTween.MoveBy(gameObject, iTween.Hash("x", 0.1f, "time", 0.1f));
                yield return new WaitForSeconds(0.1f);
                iTween.MoveBy(gameObject, iTween.Hash("x", -0.1f, "time", 0.1f));
                yield return new WaitForSeconds(0.1f);
            }
        }

        /// <summary>
        /// Launches each star toward the local origin 0.1 s after the previous one, so n stars take
        /// n×0.1 s. It then starts a 2 s white-to-clear fade of finalWhite and returns without
        /// waiting for the fade or the stars.
        /// </summary>
        private IEnumerator FinalExplosion()
        {
            for (int i = 0; i < finalStars.Length; i++)
            {
                finalStars[i].SetActive(true);
                iTween.MoveTo(finalStars[i], iTween.Hash(
                    "position", Vector3.zero,
                    "islocal", true,
                    "time", 0.7f,
                    "oncompletetarget", gameObject,
                    "oncomplete", "OnStarFinish",
                    "oncompleteparams", finalStars[i]));
                yield return new WaitForSeconds(0.1f);
            }
            
            finalWhite.gameObject.SetActive(true);
            iTween.ValueTo(gameObject, iTween.Hash(
                    "from", Color.white,
                    "to", Color.clear,
                    "time", 2,
                    "onupdate", "UpdateFlash",
                    "onupdatetarget", gameObject));
        }

        /// <summary>
        /// Called by name from each star tween with that star as its argument, and hides the star
        /// when it arrives.
        /// </summary>
        private void OnStarFinish(GameObject star)
        {
            star.SetActive(false);
        }

        private void UpdateDamageFrame(Color color)
        {
            for (int i = 0; i < damageFrames.Length; i++)
            {
                damageFrames[i].color = color;
            }

            // The full-screen overlay gets half the alpha of the frames, e.g. 0.3 when the frames
            // are at 0.6.
            damageScreen.color = new Color(color.r, color.g, color.b, color.a / 2);
        }

        private void UpdateFlash(Color color)
        {
            finalWhite.color = color;
        }
        
        /// <summary>
        /// Fades the dead sprite; StartDeadAnimation's tween calls it by name.
        /// </summary>
        private void UpdateBoss(Color color)
        {
            deadImage.color = color;
        }
    }
}
