/*
 * Slides a start button up into place over half a second when the menu enters the start state.
 * When the menu leaves that state, the button slides down 200 units and is deactivated. A version
 * label is shown only in the start state. OptionsMenu calls Init once, then SetState; Update
 * drives the motion from counterStartButton.
 */
using UnityEngine;
using UnityEngine.UI;

public class OptionsMenuUI : MonoBehaviour
{
    public GameObject objStartButton;
    public GameObject objVersion;

    private OptionsMenu.State state;
    /// <summary>
    /// Runs from 0, where the button is 200 units below its rest position, to timeFadeStartButton,
    /// where it is at posStartButton.
    /// </summary>
    private float counterStartButton;
    private const float timeFadeStartButton = 0.5f;
    private Vector3 posStartButton;
    private float lockCounter;
    private float lockDuration = 0.7f;

    /// <summary>
    /// lockCounter only counts down in the full state; nothing else reads or sets it.
    /// </summary>
    void Update()
    {
        if (state == OptionsMenu.State.full && lockCounter > 0)
        {
            lockCounter -= Time.deltaTime;
        }

        if (state != OptionsMenu.State.start && objStartButton.activeSelf)
        {
            // For example, 0.25 s after leaving start from a full 0.5, the counter is 0.25 and the
            // button sits (1 - 0.25/0.5) * 200 = 100 units below rest.
            counterStartButton -= Time.deltaTime;
            if (counterStartButton <= 0)
            {
                counterStartButton = 0;
                objStartButton.SetActive(false);
            }
            else
            {
                objStartButton.transform.position = new Vector3(posStartButton.x, posStartButton.y - (1 - counterStartButton / timeFadeStartButton) * 200f, posStartButton.z);
            }
        }
        else
        if (state == OptionsMenu.State.start && counterStartButton < timeFadeStartButton)
        {
            counterStartButton += Time.deltaTime;
            if (counterStartButton >= timeFadeStartButton)
            {
                counterStartButton = timeFadeStartButton;
            }
            objStartButton.transform.position = new Vector3(posStartButton.x, posStartButton.y - (1 - counterStartButton / timeFadeStartButton) * 200f, posStartButton.z);
        }
    }

    public void Init()
    {
        objStartButton.SetActive(false);
        // The rest position is captured once, in world space.
        posStartButton = objStartButton.transform.position;
        objVersion.GetComponent<Text>().text = "v" + Application.version;
    }

    public void OnClick(GameObject _obj)
    {
        if (_obj == objStartButton)
        {
			OptionsMenu.ShowPolicy ();
        }
    }

    /// <summary>
    /// Only shows the button for the start state; Update slides it in, or out and then hides it.
    /// </summary>
    public void SetState(OptionsMenu.State _state)
    {
        state = _state;
        if (state == OptionsMenu.State.start)
            objStartButton.SetActive(true);
        objVersion.SetActive(state == OptionsMenu.State.start);
    }
}
