/*
 * Static identifier and version strings for the app package.
 */
using UnityEngine;

public static class BundleIdentifier
{
	public static readonly string id = "com.CymeVel.VRKarts_GP";
	public static readonly string version = "1.01";
}
