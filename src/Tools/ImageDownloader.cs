/*
 * Serves texture requests that arrive on the main command stream under EVENT_GET_IMAGE while the
 * component is enabled. Requests are queued, and each finished image load starts the next queued
 * request. An image is first looked for as a PNG cached under persistent data. If that fails, it
 * is fetched from its URL and saved to the cache before the callback receives it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Assets.Scripts.Common;
using UnityEngine;
using Yarx;
using Yarx.Subjects;

namespace Tools
{
	public class ImageDownloader : MonoBehaviour
	{
		public const string EVENT_GET_IMAGE = "ImageDownloader.EventGetImage";
		
		private CompositeDisposable _subscriptions;
		
		private readonly Queue<Task> _tasks = new Queue<Task>();

		private string ImagesFolder
		{
			get { return Path.Combine(Application.persistentDataPath, Path.Combine("download", "images")); }
		}
		
		private void OnEnable()
		{
			_subscriptions = new CompositeDisposable
			{
				CommandsStreams.Main.Subscribe<string, Action<Texture2D>>(EVENT_GET_IMAGE, OnGetImage)
			};
		}

		private void OnDisable()
		{
			Utils.DisposeAndSetNull(ref _subscriptions);
		}

		private void OnGetImage(string url, Action<Texture2D> callback)
		{
			_tasks.Enqueue(new Task { Url = url, Callback = callback });
			
			// A load starts only when this request is the sole queued entry, and later entries are
			// picked up when a finished GetImage calls LoadNextImage.
			if (_tasks.Count == 1)
			{
				LoadNextImage();
			}
		}

		private IEnumerator GetImage(Task task)
		{
			var localPath = GetLocalImagePath(task.Url);

			Texture2D result = null;
			
			yield return StartCoroutine(LoadImage("file://" + localPath, (texture => result = texture)));

			if (result != null)
			{
				task.Callback(result);

				LoadNextImage();

				yield break;
			}

			yield return StartCoroutine(LoadImage(task.Url, (texture => result = texture)));

			if (result != null)
			{
				//Save loaded image
				try
				{
					// A failed save is only logged, so the callback still receives the downloaded
					// texture.
					Directory.CreateDirectory(ImagesFolder);
					var bytes = result.EncodeToPNG();
					File.WriteAllBytes(localPath, bytes);
				}
				catch (Exception ex)
				{
					Debug.LogError("Failed to save image:\n" + ex);
				}
				
				task.Callback(result);

				LoadNextImage();
			}
		}

		private IEnumerator LoadImage(string url, Action<Texture2D> callback)
		{
			Texture2D texture = null;
			
			using (var www = new WWW(url))
			{
				yield return www;

				if (string.IsNullOrEmpty(www.error))
				{
					texture = www.texture;
				}
				else
				{
					Debug.LogWarning("Failed to load image:\n" + www.error);
				}
			}
			
			callback(texture);
		}
		
		/// <summary>
		/// For example, 'a/b.jpg' becomes 'a_b.jpg.png' inside ImagesFolder, because '/' is an
		/// invalid file name character on every platform.
		/// </summary>
		private string GetLocalImagePath(string url)
		{
			var file = string.Copy(url);

			var invalidChars = Path.GetInvalidFileNameChars();
			foreach (var ch in invalidChars)
			{
				file = file.Replace(ch, '_');
			}
			
			return Path.Combine(ImagesFolder, file + ".png");
		}
		
		private void LoadNextImage()
		{
			if (_tasks.Count > 0)
			{
				StartCoroutine(GetImage(_tasks.Dequeue()));
			}
		}
		
		private struct Task
		{
			public string Url;
			public Action<Texture2D> Callback;
		}
	}
}
