/*
 * Assets tracks asset loads in two ways. Enqueue loads go into a bounded FIFO queue, where the
 * oldest load is released once the queue is full. Preload loads are cached by path and kept until
 * Clear, and GetProgress reports the fraction of them that are done. Clear releases what both
 * sides hold and empties every collection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace VEngine
{
	public class Assets
	{
		private readonly List<Asset> preload = new List<Asset>();
		private readonly Dictionary<string, Asset> cache = new Dictionary<string, Asset>();
		private readonly Queue<Asset> queue = new Queue<Asset>();
		private int queueSize = 10;

		public void SetQueueSize(int size, bool autoMaxSize = true)
		{
			// With autoMaxSize the size can only grow: a current size of 10 with a request of 5
			// stays 10. Without it, the size is set exactly.
			queueSize = autoMaxSize ? Math.Max(queueSize, size) : size;
		}

		public Asset Enqueue(string path, Type type, Action<Asset> completed = null)
		{
			// When the queue already holds queueSize entries, the oldest one is released to make
			// room.
			if (queue.Count >= queueSize) queue.Dequeue().Release();
			var asset = Asset.LoadAsync(path, type, completed);
			queue.Enqueue(asset);
			return asset;
		}

		public Asset Preload(string path, Type type, Action<Asset> completed = null)
		{
			// A repeated path returns the first load, and this call's completed callback is not
			// attached to it.
			if (cache.TryGetValue(path, out var asset)) return asset;
			asset = Asset.LoadAsync(path, type, completed);
			cache.Add(path, asset);
			preload.Add(asset);
			return asset;
		}

		public T GetAsset<T>(string path) where T : UnityEngine.Object
		{
			// Only preloaded paths are found here; assets loaded through Enqueue are never in the
			// cache.
			if (cache.TryGetValue(path, out var asset)) return asset.Get<T>();
			return null;
		}

		public float GetProgress()
		{
			var count = 0;
			foreach (var asset in preload)
				if (asset.isDone)
					count++;
			// E.g. 3 of 4 done gives 0.75; with nothing preloaded there is nothing to wait for: 1.
			return preload.Count == 0 ? 1f : count * 1f / preload.Count;
		}

		public void Clear()
		{
			foreach (var asset in queue) asset.Release();
			queue.Clear();
			// Preloaded assets that report an error are dropped from the list without being
			// released.
			foreach (var asset in preload)
				if (string.IsNullOrEmpty(asset.error))
					asset.Release();
			preload.Clear();
			cache.Clear();
		}
	}
}
