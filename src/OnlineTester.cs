/*
 * Counts any reachability other than NotReachable as online.
 */
using UnityEngine;

public static class OnlineTester
{
	public static bool online
	{
		get { return Application.internetReachability != NetworkReachability.NotReachable; }
	}
}
