/*
 * Gates a link behind a hold-to-open popup: the link opens only after the button is held for five
 * seconds, and textCounter shows the remaining whole seconds. SetLink resets the countdown, OnDown
 * starts it and OnUp cancels it. Update then opens the link and calls onCloseButton, which
 * CrossPromoUI uses to close the popup.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace CrossPromo
{
    public class CrossPromoPopup : MonoBehaviour
    {
        [NonSerialized]
        public Action onCloseButton = delegate { };

        public Text textParentPopup;
        public Text textParentButton;
        public Text textCounter;
        private string link = null;
        const float timerLength = 5.0f;
        float counter = 0;
        bool down = false;
        DateTime timeStart;

        void Update ()
        {
            if (down) {
                // Uses wall-clock time since the press, not frame time.
                SetTime((float)(DateTime.Now - timeStart).TotalSeconds);
                if (counter >= timerLength) {
                    // An empty link opens the Facebook page from the options.
                    if (string.IsNullOrEmpty(link)) {
                        CrossPromo.OnFacebook();
                    } else {
                        Application.OpenURL(link); 
                    }
                    onCloseButton();
                    // Clearing down makes the link open only once per hold.
                    down = false;
                }
            }
        }
 
        public void Init(Options _options)
        {
            textParentPopup.font = _options.fontParentPopup;
            textParentPopup.text = _options.textParentPopup;
            textParentButton.font = _options.fontParentButton;
            textParentButton.text = _options.textParentButton;
            textCounter.font = _options.fontParentCounter;
        }
         
        public void SetLink(string _link)
        {
            SetTime(0.0f);
            link = _link;
            down = false;
        }

        public void OnDown()
        {
            down = true;
            timeStart = DateTime.Now;
        }

        public void OnUp()
        {
            down = false;
            SetTime(0.0f);
        }
		 
        public void SetTime(float _time)
        {
            // Holding for 1.2 s gives counter 1.2 and a display of 4; the upper clamp of 5.1 lets
            // the display reach 0 and the check in Update succeed.
            counter = Mathf.Clamp(_time, 0.0f, timerLength + 0.1f);
            textCounter.text = Mathf.CeilToInt(timerLength - counter).ToString();
        }

        public void Close()
        {
            onCloseButton();
        }
    }
}
