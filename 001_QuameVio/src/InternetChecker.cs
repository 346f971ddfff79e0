/*
 * True unless Unity reports the network as not reachable at all.
 */
using UnityEngine;

public static class InternetChecker
{
	public static bool hasConnection
	{
		get { return Application.internetReachability != NetworkReachability.NotReachable; }
	}
}
