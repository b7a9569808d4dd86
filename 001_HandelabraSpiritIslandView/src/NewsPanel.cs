/*
 * Shows the current news item from NewsHelper and keeps it up to date. Start fills the labels from
 * any item NewsHelper already holds; then, if an update is due and Parse is initialized,
 * RefreshNews fetches items, waits for them and refreshes the panel. UpdateNewsArea reports
 * whether a cached image was available, and when none was, DownloadNewsImage fetches the image,
 * saves it through NewsHelper and shows it. ShowOtherNews moves to another item by offset and then
 * follows the same path.
 */
using Handelabra.SpiritIsland.Engine.Controller;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace Handelabra.SpiritIsland.View
{
    public class NewsPanel : MonoBehaviour
    {
        public TextMeshProUGUI HeadingLabel;
        public TextMeshProUGUI DescriptionLabel;
        public Button Button;
        public TextMeshProUGUI ButtonLabel;
        public Image Image;

        /// <summary>
        /// Set once any item has been displayed; never reset.
        /// </summary>
        public bool Loaded { get; private set; }

        /// <summary>
        /// The sprite assigned in the scene, restored when an item has no cached image.
        /// </summary>
        private Sprite _defaultImageSprite;

        private void Start()
        {
            _defaultImageSprite = Image.sprite;
            UpdateNewsArea();

            if (NewsHelper.ShouldUpdate && ParseManager.Initialized)
            {
                StartCoroutine(RefreshNews());
            }
        }

        private void Update()
        {
        }

        /// <summary>
        /// Returns true only when an item exists and its cached image was shown, so a false result
        /// tells callers an image download may be needed; with no item, nothing changes.
        /// </summary>
        private bool UpdateNewsArea()
        {
            bool didUpdate = false;

            if (NewsHelper.DisplayNewsItem != null)
            {
                HeadingLabel.text = NewsHelper.DisplayNewsItem.Title;
                DescriptionLabel.text = NewsHelper.DisplayNewsItem.Description;

                // The button is optional and appears only when the item has both a title and a
                // URL.
                if (Button != null)
                {
                    string title = NewsHelper.DisplayNewsItem.ButtonTitle;
                    string url = NewsHelper.DisplayNewsItem.ButtonURL;
                    if (!string.IsNullOrEmpty(title) && !string.IsNullOrEmpty(url))
                    {
                        Button.gameObject.SetActive(true);
                        ButtonLabel.text = title;
                    }
                    else
                    {
                        Button.gameObject.SetActive(false);
                    }
                }

                Texture2D texture = NewsHelper.CachedNewsImageTexture;
                if (texture != null)
                {
                    // The sprite covers the whole texture, with its pivot at the bottom-left
                    // corner.
                    Image.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0, 0));
                }
                else
                {
                    Image.sprite = _defaultImageSprite;
                }
                didUpdate = texture != null;

                Loaded = true;
            }

            return didUpdate;
        }

        private IEnumerator RefreshNews()
        {
            NewsHelper.UpdateNewsItems();

            // Wait until we have fetched news
            while (!NewsHelper.LastUpdated.HasValue)
            {
                yield return null;
            }

            NewsHelper.StoreUpdatedTime();

            if (!UpdateNewsArea() && NewsHelper.DisplayNewsItem != null)
            {
                // We have new news, get the image if it wasn't in our cache
                yield return StartCoroutine(DownloadNewsImage());
            }
        }

        private IEnumerator DownloadNewsImage()
        {
            // Repeats while the cached texture reads null, retrying failed downloads every five
            // seconds; a missing URL ends the loop.
            while (NewsHelper.CachedNewsImageTexture == null)
            {
                string imageURL = NewsHelper.DisplayNewsItem.ImageURL;
                if (imageURL != null)
                {
                    Debug.Log("Downloading news image: " + imageURL);

                    // The cache path is read before the request so it can be compared once the
                    // download finishes.
                    string path = NewsHelper.CachedNewsImagePath;
                    var imageRequest = new UnityWebRequest(imageURL);
                    var downloadHandler = new DownloadHandlerTexture();
                    imageRequest.downloadHandler = downloadHandler;
                    yield return imageRequest.SendWebRequest();

                    Debug.Log("Image download isDone: " + imageRequest.isDone.ToString() + " bytes: " + imageRequest.downloadedBytes + " error: " + imageRequest.error);

                    // A download counts as good only when it has finished, is non-empty and has no
                    // error.
                    if (imageRequest.isDone && imageRequest.downloadedBytes > 0 && string.IsNullOrEmpty(imageRequest.error))
                    {
                        Texture2D texture = downloadHandler.texture;

                        // The image is saved as PNG through NewsHelper before it is shown.
                        byte[] pngData = texture.EncodeToPNG();
                        NewsHelper.SaveImage(path, pngData);

                        // The image is shown only if CachedNewsImagePath still equals the path
                        // captured before the request, so an image fetched for one path isn't
                        // displayed once the path has moved on.
                        if (NewsHelper.CachedNewsImagePath == path)
                        {
                            Image.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0, 0));
                        }
                    }
                    else
                    {
                        Debug.LogError("Failed to download image, trying again in a bit.");
                        yield return new WaitForSeconds(5);
                    }
                }
                else
                {
                    Debug.LogWarning("News image URL is null!");
                    break;
                }
            }
        }

        public void NewsActionPressed()
        {
            if (NewsHelper.DisplayNewsItem != null && !string.IsNullOrEmpty(NewsHelper.DisplayNewsItem.ButtonURL))
            {
                Application.OpenURL(NewsHelper.ReplaceURLTemplates(NewsHelper.DisplayNewsItem.ButtonURL));
            }
        }

        public void ShowOtherNews(int offset)
        {
            if (NewsHelper.DisplayNewsItem != null)
            {
                // Nothing happens when no item is displayed; otherwise, a missing cached image
                // starts a fresh download coroutine.
                NewsHelper.DisplayRelativeItem(offset);

                if (!UpdateNewsArea())
                {
                    StartCoroutine(DownloadNewsImage());
                }
            }
        }
    }
}
