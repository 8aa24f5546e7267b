/*
 * Drives a horizontally paged list that seems endless. It keeps three pages of entries side by
 * side, previous, current and next, and refills them as pages change. Init clones the prefab at
 * each placeholder and one page-width to each side, then sizes the content. After a drag ends, the
 * next scroll change starts an auto-scroll toward the nearer edge. On arrival, Update snaps back
 * to the middle, and SetPage asks RequireData to refill all three pages.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;

public class ScrollablePage : MonoBehaviour {
    [SerializeField] protected RectTransform transViewport;
    [SerializeField] protected RectTransform transContent;
    [SerializeField] protected ScrollRect scrollRect;
    [SerializeField] protected ScrollNavigationBar navigationBar;
    [SerializeField] protected int numRows = 2;
    [SerializeField] protected float scrollSpeedStd = 1f;
    [SerializeField] protected RectTransform prefab;
    [SerializeField] protected RectTransform[] placeholders;

    protected int numEntriesPerPage = -1;
    protected Vector2 lastScrollValue;
    protected int currentPage = -1;
    protected bool autoScroll;
    protected bool dragEnded;
    protected float scrollTarget;
    protected float scrollSpeed;
    protected RectTransform[] entries;
    protected int numTotalEntries;
    protected bool initialized;

    /// <summary>
    /// The first entry of the middle, current page, or null before Init.
    /// </summary>
    public GameObject firstEntry
    {
        get {
            return (entries != null && entries.Length > numEntriesPerPage ? entries[numEntriesPerPage].gameObject : null);
        }
    }

    /// <summary>
    /// These start as empty lambdas so they can be invoked without subscribers. RequireData gets an
    /// entry object, its data index (-1 for none) and whether it sits on the visible middle page.
    /// </summary>
    public System.Action<GameObject, int, bool> RequireData = new System.Action<GameObject, int, bool>((a, b, c) => {});
    public System.Action OnDataUpdateDone = new System.Action(() => {});
    public System.Action OnScroll = new System.Action(() => {}); 
    
    protected void Init() {
        if (initialized) {
            return;
        }

        numEntriesPerPage = placeholders.Length;

        // The column gap comes from the first two placeholders, so they must be horizontal
        // neighbours. With width 100 and x values 0 and 120, border is 20; six placeholders in two
        // rows give three columns and an offset of 360 per page.
        float width = prefab.rect.width;
        float border = placeholders[1].anchoredPosition.x - placeholders[0].anchoredPosition.x - width;
        float colsPerPage = ((float)(placeholders.Length) / numRows);
        float offset = colsPerPage * (width+border);

        // Slots 0..n-1 hold the previous page, n..2n-1 the current page at the placeholder
        // positions, and 2n..3n-1 the next page.
        entries = new RectTransform[placeholders.Length*3];

        // create buffer entries
        for (int b = 0; b < numEntriesPerPage; ++b) {
            entries[b + numEntriesPerPage] = CreateEntry(b + numEntriesPerPage, new Vector2(placeholders[b].anchoredPosition.x, placeholders[b].anchoredPosition.y), placeholders[b]);
        }

        for (int b = 0; b < numEntriesPerPage; ++b) {
            entries[b] = CreateEntry(b, new Vector2(placeholders[b].anchoredPosition.x-offset, placeholders[b].anchoredPosition.y), placeholders[b]);
        }

        for (int b = 0; b < numEntriesPerPage; ++b) {
            entries[b + 2 * numEntriesPerPage] = CreateEntry(b + 2 * numEntriesPerPage, new Vector2(placeholders[b].anchoredPosition.x+offset, placeholders[b].anchoredPosition.y), placeholders[b]);
        }

        // de-activate template and placeholder objects
        prefab.gameObject.SetActive(false);
        for (int i = 0; i < placeholders.Length; ++i) {
            GameObject.Destroy(placeholders[i].gameObject);
        }

        // Three pages minus the trailing gap, plus any viewport width beyond one page, leave a
        // scroll range of exactly two page steps. Normalized x 0, 0.5 and 1 then show the
        // previous, current and next page; the example with a 340 wide viewport gives 1060.
        float width_content = 3 * colsPerPage*(width+border) - border + (transViewport.rect.width-(colsPerPage*width + (colsPerPage-1)*border));
        transContent.sizeDelta = new Vector2(width_content, transContent.sizeDelta.y);

        initialized = true;
    }

    protected RectTransform CreateEntry(int _index, Vector2 _pos, RectTransform _rectTrans) {
        GameObject go = GameObject.Instantiate(prefab.gameObject);
        go.name = _index.ToString("00");
        go.SetActive(true);
        RectTransform copy = go.GetComponent<RectTransform>();
        copy.SetParent(placeholders[0].transform.parent, false);
        copy.localScale = Vector3.one;
        copy.anchoredPosition = _pos;
        copy.eulerAngles = _rectTrans.eulerAngles;
        copy.anchorMin = _rectTrans.anchorMin;
        copy.anchorMax = _rectTrans.anchorMax;
        copy.pivot = _rectTrans.pivot;

        return copy;
    }

    void Update() {
        if (autoScroll && initialized) {
            // A target of 1 scrolls toward the next page and 0 toward the previous. Passing it
            // resets the view to 0.5 and changes page, so the refilled middle page replaces what
            // was just scrolled into view.
            if (scrollTarget > 0.5f) {
                float x = scrollRect.normalizedPosition.x + scrollSpeed * Time.deltaTime;
                if (x > scrollTarget) {
                    x = 0.5f;
                    autoScroll = false;
                    OnNextPage();
                }
                scrollRect.normalizedPosition = new Vector2 (x, scrollRect.normalizedPosition.y);
            } else {
                float x = scrollRect.normalizedPosition.x - scrollSpeed * Time.deltaTime;
                if (x < scrollTarget) {
                    x = 0.5f;
                    autoScroll = false;
                    OnPreviousPage();
                }
                scrollRect.normalizedPosition = new Vector2 (x, scrollRect.normalizedPosition.y);
            }
        }
    }

    public void SetNumEntries(int _entries) {
        Init();

        numTotalEntries = _entries;
        SetPage(0);
        scrollRect.normalizedPosition = new Vector2(0.5f, scrollRect.normalizedPosition.y);
        scrollRect.content.anchoredPosition = Vector2.zero;
    }

    public void OnScrollChanged(Vector2 _value) {
        lastScrollValue = _value;

        if (scrollRect.enabled && dragEnded) {
            // Acts only on the first scroll change after a drag ended and heads for whichever edge
            // the view is nearer. The speed never drops below scrollSpeedStd.
            scrollSpeed = Mathf.Max(scrollSpeedStd, Mathf.Abs(_value.x) * Time.deltaTime);
            scrollTarget = scrollRect.normalizedPosition.x > 0.5f ? 1f : 0f;
            autoScroll = true;
            dragEnded = false;
        }
    }

    public void OnDragEnd(BaseEventData _data) {
        if (scrollRect.enabled) {
            dragEnded = true;
        }
    }

    public void SetPage(int _page) {
        // When everything fits on one page, scrolling is off and the middle page gets indices
        // 0..n-1 even if fewer entries exist. The side pages get -1, so the callback must handle
        // indices at or beyond the total.
        if (numTotalEntries <= numEntriesPerPage) {
            currentPage = 0;
            scrollRect.enabled = false;
            scrollRect.normalizedPosition = new Vector2(0.5f, scrollRect.normalizedPosition.y);

            for (int b = 0; b < numEntriesPerPage; ++b) {
                RequireData(entries[b].gameObject, -1, false);
            }
            for (int b = 0; b < numEntriesPerPage; ++b) {
                RequireData(entries[b + numEntriesPerPage].gameObject, b, true);
            }
            for (int b = 0; b < numEntriesPerPage; ++b) {
                RequireData(entries[b + 2 * numEntriesPerPage].gameObject, -1, false);
            }

            if (navigationBar != null) {
                navigationBar.SetData(1, 0, true);
            }
        } else {        
            scrollRect.enabled = true;

            int[] indexEntries = new int[3];
            // The page count rounds up, and the page wraps by one step only: -1 becomes the last
            // page, and any value at or above the count becomes 0.
            int pages = numTotalEntries / numEntriesPerPage;
            if (numTotalEntries % numEntriesPerPage > 0) {
                ++pages;
            }

            if (_page < 0) {
                currentPage = pages-1;
            } else if (_page >= pages) {
                currentPage = 0;
            }  else {
                currentPage = _page;
            }

            // With 14 entries at 6 per page there are 3 pages. Page 0 fills its side pages from 12
            // and 6, page 2 from 6 and 0; side indices such as 12..17 can exceed the total.
            indexEntries[1] = currentPage*numEntriesPerPage;
            indexEntries[0] = (currentPage > 0 ? (currentPage-1)*numEntriesPerPage : ((pages-1)*numEntriesPerPage));
            indexEntries[2] = (currentPage+1 < pages ? ((currentPage+1)*numEntriesPerPage) : 0);

            for (int b = 0; b < numEntriesPerPage; ++b) {
                RequireData(entries[b].gameObject, b + indexEntries[0], false);
            }
            for (int b = 0; b < numEntriesPerPage; ++b) {
                RequireData(entries[b + numEntriesPerPage].gameObject, b + indexEntries[1], true);
            }
            for (int b = 0; b < numEntriesPerPage; ++b) {
                RequireData(entries[b + 2 * numEntriesPerPage].gameObject, b + indexEntries[2], false);
            }

            if (navigationBar != null) {
                navigationBar.SetData(pages, currentPage, true);
            }
        }

        OnDataUpdateDone();
    }

    public void OnPreviousPage() {
        OnScroll();
        SetPage(currentPage-1);
    }

    public void OnNextPage() {
        OnScroll();
        SetPage(currentPage+1);
    }
    
    public void ResetPage() {
        SetPage(currentPage);
    }
}
