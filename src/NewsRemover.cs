/*
 * On start, reads a saved news file, deletes every file listed in its banner section, then deletes
 * the save file and removes this component.
 */
using UnityEngine;
using System.Text;
using System.IO;
using System;

public class NewsRemover : MonoBehaviour {
	public string saveFileName = "news.sv";
	
	void Start() {
		if (File.Exists(GetPath(saveFileName))) {
			
			string data;
			using (StreamReader sr = new StreamReader(GetPath(saveFileName), Encoding.Unicode)) {
				data = sr.ReadToEnd();
			}
			
			if (!string.IsNullOrEmpty(data) && data.Length >= 5) {
				// The fifth '*' section must start with the line "banner". Each later line not
				// starting with '/' is split on '|', and its fourth field names a file, so
				// "a|b|c|x.png" deletes x.png. The header line has one field and is skipped.
				string[] sections = data.Replace("\r", string.Empty).Split('*');
				if (sections.Length >= 5) {
					string[] bannerData = sections[4].Split('\n');
					if (bannerData[0].CompareTo("banner") == 0) {
						foreach (string toDelete in bannerData) {
							if (string.IsNullOrEmpty(toDelete) || toDelete[0] == '/') {
								continue;
							}
							
							string[] split = toDelete.Split('|');
							if (split.Length < 4) {
								continue;
							}
							
							File.Delete(GetPath(split[3]));
						}
					}
				}
			}

			File.Delete(GetPath(saveFileName));
		}

		Destroy(this);
	}

	private string GetPath(string fileName) {
        if (Application.isEditor) {
            return Application.dataPath + "/../Savegames/" + fileName;
        } else {
		    return Application.persistentDataPath + "/" + fileName;
        }
	}
}
