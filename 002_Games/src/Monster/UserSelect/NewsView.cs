/*
 * Builds the news list from a JSON array and marks items whose ids are not in the comma-joined
 * list stored in PlayerPrefs. The first OpenNews starts image downloads for items with a URL and
 * appends the new ids to that stored list. The back key is re-pointed as the player moves between
 * the list, a single-article popup, and closed, each level sending it one level up.
 */
using Monster.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Monster.UserSelect
{
    public class NewsView : MonoBehaviour
    {
        [SerializeField]
        private GameObject newNewsIcon = null;
        [SerializeField]
        private Text newNewsCount = null;
        [SerializeField]
        private GameObject view = null;
        [SerializeField]
        private GameObject listView = null;
        [SerializeField]
        private NewsArticle imageNewsPrefab = null;
        [SerializeField]
        private NewsArticle normalNewsPrefab = null;
        [SerializeField]
        private Transform parent = null;
        [SerializeField]
        private NewsArticle popup = null;
        /// <summary>
        /// One article per JSON item, in array order. SetNews fills it, and OpenNews needs it
        /// filled.
        /// </summary>
        private NewsArticle[] articles;
        /// <summary>
        /// Set by the first OpenNews, so images are requested and ids stored only once per
        /// instance.
        /// </summary>
        private bool loaded = false;
        private Action lastAction;

        /// <summary>
        /// Ids seen as new when SetNews ran; OpenNews appends them to the stored list.
        /// </summary>
        private List<string> newNews = new List<string>();

        public void SetNews(JsonNode jsonNode)
        {
            List<string> clickedNews = new List<string>();
            // An empty stored value splits into a single empty entry, which matches no numeric id,
            // so every item counts as new.
            string[] ids = PlayerPrefs.GetString(Constants.NEWS_IDS).Split(',');
            for(int i = 0; i < ids.Length; i++)
            {
                clickedNews.Add(ids[i]);
            }
            articles = new NewsArticle[jsonNode.Count];
            for (int i = 0; i < jsonNode.Count; i++)
            {
                string url = jsonNode[i]["url"].Get<string>();
                NewsArticle instance;
                if (string.IsNullOrEmpty(url))
                {
                    instance = Instantiate(normalNewsPrefab, parent);
                }
                else
                {
                    instance = Instantiate(imageNewsPrefab, parent);
                }
                string id = jsonNode[i]["id"].Get<long>().ToString();
                bool isNew = !clickedNews.Contains(id);
                if (isNew)
                {
                    newNews.Add(id);
                }
                instance.Populate(this, jsonNode[i], isNew);
                articles[i] = instance;
            }
            if (newNews.Count == 0)
            {
                newNewsIcon.SetActive(false);
            }
            else
            {
                // When there are new items, the icon keeps its scene state and shows the count,
                // e.g. "+3" for three unseen items.
                newNewsCount.text = "+" + newNews.Count;
            }
        }


        public delegate void OnDownloaded(Sprite sprite);

        IEnumerator DownloadImage(int num, string url, OnDownloaded onDownloaded)
        {
            // The starting texture size does not limit the result, because LoadImageIntoTexture
            // resizes the texture to the downloaded image.
            Texture2D texture = new Texture2D(500, 300, TextureFormat.RGBA32, false);
            WWW www = new WWW(url);
            yield return www;
            
            www.LoadImageIntoTexture(texture);
            Sprite sprite = Sprite.Create(texture, new Rect(0,0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
            onDownloaded(sprite);
        }

        public void OpenNews()
        {
            if (!loaded)
            {
                Singleton<MonsterSceneLoader>.Instance.LoadingSub(true);
                for (int i = 0; i < articles.Length; i++)
                {
                    string url = articles[i].Url();
                    if (!string.IsNullOrEmpty(url))
                    {
                        StartCoroutine(DownloadImage(i, url, articles[i].SetImage));
                    }
                }
                newNewsIcon.SetActive(false);
                // Example: a stored "4,7" plus new ids 9 and 12 becomes "4,7,9,12". A comma is
                // added only when the string so far is non-empty, so an empty start gives "9,12".
                string clickedNews = PlayerPrefs.GetString(Constants.NEWS_IDS);
                for(int i=0;i<newNews.Count; i++)
                {
                    if (!string.IsNullOrEmpty(clickedNews))
                    {
                        clickedNews += "," ;
                    }
                    clickedNews += newNews[i];
                }
                PlayerPrefs.SetString(Constants.NEWS_IDS, clickedNews);
                loaded = true;
                Singleton<MonsterSceneLoader>.Instance.LoadingSub(false);
            }
            view.SetActive(true);
            // Saves the back-key action in force before opening, so CloseNews can put it back.
            lastAction = Singleton<AndroidEscape>.Instance.GetAction();
            Singleton<AndroidEscape>.Instance.SetAction(CloseNews);
        }

        public void CloseNews()
        {
            view.SetActive(false);
            Singleton<AndroidEscape>.Instance.SetAction(lastAction);
        }

        public void OpenNotice(Sprite image, JsonNode jsonNode, bool isNew)
        {
            popup.Populate(this, jsonNode, isNew);
            if (image != null)
            {
                popup.SetImage(image);
            }
            popup.gameObject.SetActive(true);
            listView.SetActive(false);

            // While a popup is open, the back key closes it, and ClosePopup hands the back key
            // back to CloseNews.
            Singleton<AndroidEscape>.Instance.SetAction(ClosePopup);
        }

        public void ClosePopup()
        {
            popup.gameObject.SetActive(false);
            listView.SetActive(true);

            Singleton<AndroidEscape>.Instance.SetAction(CloseNews);
        }
    }
}
