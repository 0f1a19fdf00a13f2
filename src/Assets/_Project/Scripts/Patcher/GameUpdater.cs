/*
 * Checks a remote text file for a newer build and, if the user agrees, downloads a patch and hands
 * it to a shell script before quitting. Start fetches VersionURL plus the Linux version file and
 * compares its first line with the AppVersion on FlowController's GoogleAnalytics component. The
 * object destroys itself when the two match or when the base URL does not start with http.
 * Otherwise a dialog offers the update, and Ok leads to ShowDownloadDialog. Its DownloadFile
 * coroutine shows progress, writes the file, then enables a button whose OnDone starts the
 * patcher.
 */
using UnityEngine;
using System.Collections;
using System;
using System.IO;
using System.Diagnostics;

public class GameUpdater : MonoBehaviour {

	public const string Platform = "Linux64";
	public string VersionURL;
	public UIDialog VersionUpdateDialog;
	private string m_fullUrl;
	private string m_patchFile;
	private string m_patchInfo;
	private bool m_versionChecked = false;

	private IEnumerator Start() {
		if (m_versionChecked) {
			Destroy(gameObject);
			yield break;
		}

		m_versionChecked = true;

		string platformVersionUrl = VersionURL;

		platformVersionUrl += "version_linux.txt";

		UnityEngine.WWW versionURL = new UnityEngine.WWW(platformVersionUrl);
		yield return versionURL;

		// Empty lines are dropped, so blank lines do not shift the fields; the response must still
		// have at least three non-empty lines.
		string[] versionText = versionURL.text.Split(new char[]{'\n'},StringSplitOptions.RemoveEmptyEntries);

		string version = versionText[0].Trim();
		string baseUrl = versionText[1].Trim();
		string updateFile = versionText[2].Trim();
		// With exactly three lines the description is empty; otherwise lines four onward are
		// rejoined and shown in both dialogs.
		m_patchInfo = String.Join("\n",versionText,3,versionText.Length-3);

		// first line is version
		// second is base url to download patch from
		// third is the patch file name
		// remainder is description of patch

		m_fullUrl = baseUrl + updateFile;
		m_patchFile = updateFile;
		string gameVersion = FlowController.Instance.GetComponent<GoogleAnalytics>().AppVersion;

		bool valid = baseUrl.StartsWith("http://");

		// Plain string inequality, so any differing version, older or newer, triggers the offer.
		if (valid&&version!=gameVersion) {
			UnityEngine.Debug.LogWarning("VERSION UPDATED\n");
			UnityEngine.Debug.LogWarning("Old " + gameVersion+ "\n");
			UnityEngine.Debug.LogWarning("New " + version + "\n");
			AdventureDialogUI dialog = UIManager.ShowDialog(VersionUpdateDialog) as AdventureDialogUI;

			dialog.Title = "Update Avaialable";
			dialog.Text = "A new version is available.\n\nCurrent Version " + gameVersion + "\nNew Version     " + version + "\n\nDo you wish to download?\n\n" + m_patchInfo;
			dialog.Buttons = new ButtonInfo[]{GameUI.CancelButton,GameUI.OkButton};
			dialog.OnChoice = (result)=>{
				if (result=="Ok") {
					UnityEngine.Debug.LogWarning("New " + version + "\n");
					ShowDownloadDialog();
				}
			};

		} else {
			UnityEngine.Debug.LogWarning("Version Up To Date " + gameVersion + "\n");
			Destroy(gameObject);
		}
	}

	void ShowDownloadDialog() {
		AdventureDialogUI dialog = UIManager.ShowDialog(VersionUpdateDialog) as AdventureDialogUI;

		dialog.Title = "Downloading";
		dialog.Text = string.Empty;
		dialog.Buttons = new ButtonInfo[]{GameUI.CreateButtonInfo("Ok",IconTypes.Ok)};
		// The only button stays disabled until the download has been written to disk.
		dialog.Buttons[0].Options = GameUI.ButtonOptions.Disabled;
		UnityEngine.Debug.LogWarning(m_fullUrl);
		UnityEngine.WWW www = new UnityEngine.WWW(m_fullUrl);
		StartCoroutine(DownloadFile(dialog,www));
	}

	private IEnumerator DownloadFile(AdventureDialogUI dialog, WWW www) {
		yield return null;

		while (!www.isDone) {
			// Progress is shown as a whole percent, e.g. 0.456 displays as 45.
			dialog.Text = "Download "+((int)(www.progress*100.0f))+"% Complete\n\n" + m_patchInfo;
			yield return null;
		}

		string patchFolder = "";
		// With an empty folder this is just the patch's file name, e.g. "dir/p.zip" becomes
		// "p.zip", written relative to the working directory.
		string file = Path.Combine(patchFolder,Path.GetFileName(m_patchFile));

		using (BinaryWriter writer = new BinaryWriter(File.Open(file,FileMode.Create))) {
			writer.Write(www.bytes);
		}

		dialog.Text = "Download Complete\n\nClick to begin patching...";
		dialog.Buttons[0].Options = GameUI.ButtonOptions.Normal;
		dialog.OnDone = ()=>{

			string patcher = Path.GetFullPath(Path.Combine (Application.dataPath, "../Patcher/patcher.sh"));
			try {
				// Marks the bundled script as executable before launching it. A failure is logged
				// and the dialog destroyed, but execution carries on to the launch attempt.
				Process chmod = Process.Start("chmod", "u+x \"" + patcher + "\"");
				chmod.WaitForExit();
			}
			catch (Exception ex)
			{
				UnityEngine.Debug.LogException(ex);
				Destroy(dialog);
			}

			string patchFile = Path.GetFullPath(file);
			string appFolder = Path.GetFullPath(System.IO.Directory.GetCurrentDirectory());
			UnityEngine.Debug.Log("PATCH FILE :" + patchFile);
			UnityEngine.Debug.Log("APP FOLDER :" + appFolder);
			try
			{

				// Both paths are quoted so that spaces in them survive as single arguments to the
				// script.
				ProcessStartInfo arguments = new ProcessStartInfo(patcher,String.Format("\"{0}\" \"{1}\"",patchFile,appFolder));
				arguments.UseShellExecute = true;
				UnityEngine.Debug.Log ("FILENAME :" + arguments.FileName);
				UnityEngine.Debug.Log ("ARGUMENTS :" + arguments.Arguments);
				Process updater = new Process();
				updater.StartInfo = arguments;
				updater.Start();
				Application.Quit();
				Application.Quit();
			}
			catch (Exception ex)
			{
				UnityEngine.Debug.LogException(ex);
				Destroy(dialog);
			}

			// Reached on every path, so the game quits whether or not the patcher started.
			Application.Quit();
		};
	}
}
