// Stand-in for the SDK's ads: placements register, but no ad is ever ready unless a test's own call
// makes one ready (a data ad: the content the test gave); a shown ad reports the result the test set.
using System;
using System.Collections.Generic;

namespace Ralriro
{
	public class Ads
	{
		public enum State { Ready, Failed, Completed }
		public enum RewardResult { RewardCompleted, RewardConfirmed, RewardFailed, RewardSkipped, VideoClosed }
		public enum EventType { Impression }

		readonly HashSet<string> m_placements = new HashSet<string>();
		/// <summary>The ready placements, each with the reward result its showing reports (null: not a rewarded ad).</summary>
		readonly Dictionary<string, RewardResult?> m_ready = new Dictionary<string, RewardResult?>();
		readonly Dictionary<string, ServiceAds.RenderableReadyDataHandler> m_renderables = new Dictionary<string, ServiceAds.RenderableReadyDataHandler>();
		ServiceAds.StateChangedHandler m_stateChanged;
		ServiceAds.RewardResultHandler m_rewardResult;
		bool m_sessionStarted;

		public void StartSession() { m_sessionStarted = true; }

		/// <summary>One handler at a time: a new one (or null) replaces the last.</summary>
		public void SetStateChangedHandler(ServiceAds.StateChangedHandler handler) { m_stateChanged = handler; }
		public void SetRewardResultHandler(ServiceAds.RewardResultHandler handler) { m_rewardResult = handler; }
		public void AddPlacement(string placement) { m_placements.Add(placement); }

		/// <summary>A placement whose ad arrives as data (an image) for the game to draw, through onDataReady.</summary>
		public void AddPlacement(string placement, ServiceAds.RenderableReadyDataHandler onDataReady)
		{
			m_placements.Add(placement);
			m_renderables[placement] = onDataReady;
		}

		/// <summary>A placement the SDK draws itself in the given screen frame.</summary>
		public void AddPlacement(string placement, int left, int top, int width, int height) { m_placements.Add(placement); }

		/// <summary>
		/// False unless the placement is registered in a started session and ready. A shown ad is no
		/// longer ready; on a later frame it reports its reward result (if any), then Completed.
		/// </summary>
		public bool Show(string placement)
		{
			RewardResult? result;
			if (!m_sessionStarted || !m_placements.Contains(placement) || !m_ready.TryGetValue(placement, out result)) return false;
			m_ready.Remove(placement);
			Console.WriteLine("[ads] Show " + placement);
			SdkQueue.Post(() =>
			{
				if (result != null && m_rewardResult != null) m_rewardResult(placement, result.Value, string.Empty);
				if (m_stateChanged != null) m_stateChanged(placement, State.Completed);
			});
			return true;
		}

		/// <summary>A shown stand-in ad has already completed, so nothing stays on screen to hide.</summary>
		public void Hide(string placement) { }

		/// <summary>A registered data placement gets its ad's content on a later frame.</summary>
		internal void DeliverData(string placement, string contentType, byte[] data)
		{
			ServiceAds.RenderableReadyDataHandler handler;
			if (!m_sessionStarted || !m_renderables.TryGetValue(placement, out handler)) return;
			ByteList bytes = new ByteList();
			bytes.AddRange(data);
			SdkQueue.Post(() => handler(placement, contentType, bytes));
		}

		internal void MakeReady(string placement, RewardResult? result)
		{
			m_ready[placement] = result;
			SdkQueue.Post(() =>
			{
				if (m_stateChanged != null) m_stateChanged(placement, State.Ready);
			});
		}
	}

	public class ServiceAds : Ads
	{
		public delegate void StateChangedHandler(string placement, Ads.State state);
		public delegate void RewardResultHandler(string placement, Ads.RewardResult result, string voucherId);
		public delegate bool RenderableReadyDataHandler(string placement, string contentType, ByteList data);

		internal ServiceAds() { }

		public static void TrackEvent(string placement, Ads.EventType eventType)
		{
			Console.WriteLine("[ads] " + eventType + " " + placement);
		}

		public static void HandleClick(string placement) { Console.WriteLine("[ads] Click " + placement); }

		/// <summary>A test's own call: the placement's ad (an interstitial or banner) becomes ready.</summary>
		public static void StandInMakeReady(string placement) { global::Hatch.ServiceAds.MakeReady(placement, null); }

		/// <summary>A test's own call: an ad arrives as content (e.g. "image/png" bytes) for a data placement.</summary>
		public static void StandInMakeReady(string placement, string contentType, byte[] data)
		{
			global::Hatch.ServiceAds.DeliverData(placement, contentType, data);
		}

		/// <summary>A test's own call: the placement's rewarded video becomes ready and, shown, reports the result.</summary>
		public static void StandInMakeReady(string placement, Ads.RewardResult result)
		{
			global::Hatch.ServiceAds.MakeReady(placement, result);
		}
	}
}
