/*
 * Builds page indicator dots from a hidden template and shows previous and next buttons for a
 * paged list. SetData rebuilds the dots only when the page count changes, then marks the active
 * page by swapping sprites.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScrollNavigationBar : MonoBehaviour {
    public GameObject btnNext;
    public GameObject btnPrev;
    public GameObject indicator;

    public Sprite spriteActive;
    public Sprite spriteInactive;

    protected GameObject[] currentIndicators;

    void Awake() {
        indicator.SetActive(false);
    }

    public void SetData(int _numPages, int _activeIndex, bool _looping) {
        // A changed count destroys all dots. With one page or fewer none are rebuilt, so the array
        // stays null.
        if (currentIndicators != null && _numPages != currentIndicators.Length) {
            for (int i = 0; i < currentIndicators.Length; ++i) {
                GameObject.Destroy(currentIndicators[i]);
            }
            currentIndicators = null;
        }

        if (currentIndicators == null && _numPages > 1) {
            currentIndicators = new GameObject[_numPages];
            for (int i = 0; i < currentIndicators.Length; ++i) {
                currentIndicators[i] = GameObject.Instantiate(indicator);
                currentIndicators[i].transform.SetParent(indicator.transform.parent, false);
                currentIndicators[i].transform.localPosition = Vector3.zero;
                currentIndicators[i].transform.localRotation = Quaternion.identity;
                currentIndicators[i].transform.localScale = Vector3.one;
                currentIndicators[i].SetActive(true);

            }
            // Each call moves an object to the front, so this order yields btnPrev, dot 0 … dot
            // n-1, btnNext, then the other children.
            btnNext.transform.SetAsFirstSibling();
            for (int i = currentIndicators.Length-1; i >= 0; --i) {
                currentIndicators[i].transform.SetAsFirstSibling();
            }
            btnPrev.transform.SetAsFirstSibling();
        }
        
        btnNext.SetActive(_numPages > 1);
        btnPrev.SetActive(_numPages > 1);
        
        if (currentIndicators != null) {
            for (int i = 0; i < currentIndicators.Length; ++i) {
                // An index outside 0..n-1 leaves every dot inactive.
                currentIndicators[i].GetComponent<Image>().sprite = (i == _activeIndex ? spriteActive : spriteInactive);
            }
        }
    }
}
