/*
 * Sends game events as HTTP GET requests tagged with the app version and a random per-run session
 * id. Only the first instance survives scene loads, and any later copy destroys itself at once.
 * The static LogEvent overloads fill a missing label or param with empty strings. They drop the
 * event when no instance exists or the device is not on a local-area network. Each request runs as
 * a coroutine counted in m_pending, so IsPending tells whether any send is still in flight.
 */
using System;
using UnityEngine;
using System.Collections;

public class GoogleAnalytics : MonoBehaviour {
	public static GoogleAnalytics Instance;
	[SerializeField] public string m_appVersion;
	public string AppVersion {
		get {return m_appVersion;}
	}
	private int m_sessionId;
	private int m_pending;

	private void Awake() {
		if ((bool) Instance) {
			DestroyImmediate(gameObject);
		} else {
			DontDestroyOnLoad(gameObject);
			m_sessionId = MyRandom.Range(0,int.MaxValue);
			Instance = this;
		}
	}
	
	public static bool IsPending {
		get{return Instance!=null&&Instance.m_pending>0;}
	}

	public static void LogEvent(string eventName) {
		LogEvent(eventName,string.Empty);
	}

	public static void LogEvent(string eventName, string label) {
		LogEvent(eventName,label,string.Empty);
	}

	public static void LogEvent(string eventName, string label,string param) {
		if (null==Instance) {
			return;
		}

		if (Application.internetReachability != NetworkReachability.ReachableViaLocalAreaNetwork) {
			return;
		}

		Instance.LogEventInternal(eventName,label,param);
	}

	private void LogEventInternal(string eventName, string label,string param) {
		string url = string.Format("http://analytics.example/test/event2.php?ver={0}&id={1}&event={2}",Instance.AppVersion,Instance.m_sessionId,eventName);

		// An empty label or param is left out of the query string entirely.
		if (string.Empty!=label) {
			url += "&label="+label;
		}

		if (string.Empty!=param) {
			url += "&param="+param;
		}

		Debug.LogWarning(url);
		StartCoroutine(MakeRequest(url));
	}

	private IEnumerator MakeRequest(string url)
	{
		m_pending++;
		
		WWW request = new WWW(url);
		yield return request;
		// The counter drops as soon as the request finishes, before its outcome is logged, whether
		// it succeeded or failed.
		m_pending--;

		if (request.error==null) {
			if (request.responseHeaders.ContainsKey("STATUS")) {
				Debug.LogWarning(request.responseHeaders["STATUS"]);
			} else {
				Debug.LogWarning("Event failed to send to Google");
			}
		} else {
			Debug.LogWarning(request.error.ToString());
		}
	}

}
