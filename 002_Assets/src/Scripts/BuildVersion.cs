/*
 * Reads the revision, client version and build number once from a REVISION text resource. Where
 * the resource or a key is absent, it falls back to local-build defaults. Each getter calls Load
 * while its field still holds its unset value, and Load fills all three fields in one pass.
 */
using UnityEngine;

public static class BuildVersion {
	static string sRevision = null;
    static string sClientVersion = null;
	static int sBuildNumber = 0;
	static string sLocalBuildNumber = "0.0.0";
	
	public static string Revision {
		get {
			if( sRevision == null ) {
				Load();
			}
			return sRevision;
		}
	}
	
	public static string ClientVersion {
		get {
			if( sClientVersion == null ) {
				Load();
			}
			return sClientVersion;
		}
	}
	
	public static int BuildNumber {
		get {
			if( sBuildNumber == 0 ) {
				Load();
			}
			return sBuildNumber;
		}
	}

	/// <summary>
	/// True when no CLIENT_VERSION key was found, or when the file's value is exactly "0.0.0".
	/// </summary>
	public static bool isLocalBuild {
		get {
			return ClientVersion == sLocalBuildNumber;
		}
	}

	private static void Load() {
		sRevision = "(Local Build)";
        sClientVersion = sLocalBuildNumber;
        TextAsset versionFile = Resources.Load<TextAsset>("REVISION");
		if( versionFile != null && versionFile.text.Contains( "P4_REVISION:" ) ) {
			// Example: "P4_REVISION: 123\r\nCLIENT_VERSION:…" leaves " 123\r\n…", which is cut at
			// the newline to " 123\r" and trimmed to " 123"; the leading space is kept because
			// only TrimEnd is used.
			string revision = versionFile.text.Substring( versionFile.text.IndexOf( "P4_REVISION:" ) + "P4_REVISION:".Length );
			int firstReturn = revision.IndexOf( "\n" );
			// If the newline is the very first character, nothing is cut and the rest of the file
			// is kept before trimming.
			if( firstReturn > 0 ) {
				revision = revision.Substring( 0, firstReturn );
			}
			sRevision = revision.TrimEnd( '\r', '\n' );
		}
		if( versionFile != null && versionFile.text.Contains( "CLIENT_VERSION:" ) ) {
			string clientVersion = versionFile.text.Substring( versionFile.text.IndexOf( "CLIENT_VERSION:" ) + "CLIENT_VERSION:".Length );
			int firstReturn = clientVersion.IndexOf( "\n" );
			if( firstReturn > 0 ) {
				clientVersion = clientVersion.Substring( 0, firstReturn );
			}
			sClientVersion = clientVersion.Trim( '\r', '\n', ' ' );
		}
		// Defaults to 1 when the file has no BUILD_NUMBER key.
		sBuildNumber = 1;
		if( versionFile != null && versionFile.text.Contains( "BUILD_NUMBER:" ) ) {
			string buildNumber = versionFile.text.Substring( versionFile.text.IndexOf( "BUILD_NUMBER:" ) + "BUILD_NUMBER:".Length );
			int firstReturn = buildNumber.IndexOf( "\n" );
			if( firstReturn > 0 ) {
				buildNumber = buildNumber.Substring( 0, firstReturn );
			}
			// int.Parse throws if the trimmed value is not an integer.
			sBuildNumber = int.Parse( buildNumber.Trim( '\r', '\n', ' ' ) );
		}
	}
}
