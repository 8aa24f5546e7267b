/*
 * Extends IText to fill the text from LocaManager by id after the base setup.
 */
using UnityEngine;
using UnityEngine.UI;

public class LocaText : IText {
    public string id;
    
    public override void Init() {
        base.Init();

        if (text != null && !string.IsNullOrEmpty(id)) {
            text.text = LocaManager.GetString(id);
        }
    }
}
