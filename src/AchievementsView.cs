/*
 * Clones one row per achievement of AchievementsManager.Instance under this transform during
 * Awake, and keeps rows with a claimable next step at the top. ReArrange runs on every enable and
 * after each claim.
 */
using UnityEngine;

public class AchievementsView : MonoBehaviour
{
    [SerializeField]
    private AchievementsViewItem _template;
    private AchievementItem[] _items;

    private void Awake()
    {
        _items = new AchievementItem[AchievementsManager.Instance.Achievements.Length];
        int counter = 0;

        foreach (Achievement achievement in AchievementsManager.Instance.Achievements)
        {
            GameObject itemObject = Instantiate(_template.gameObject);
            AchievementsViewItem viewItem = itemObject.GetComponent<AchievementsViewItem>();
            viewItem.Redraw(achievement);
            _items[counter++] = new AchievementItem { RectTransform = itemObject.GetComponent<RectTransform>(), Achievement = achievement};
            itemObject.transform.SetParent(transform);
            itemObject.transform.localScale = Vector3.one;
            itemObject.SetActive(true);
        }
    }

    private void OnEnable()
    {
        ReArrange(true);
    }

    public void ReArrange(bool force = false)
    {
        // Pass one restores the original order at the end. Pass two walks backwards and moves each
        // available row to the front, so those rows keep their relative order: rows A, B, C with A
        // and C available become A, C, B.
        for (int i = 0; i < _items.Length; i++)
        {
            _items[i].RectTransform.SetAsLastSibling();
        }

        for (int i = _items.Length - 1; i >= 0; i--)
        {
            if (_items[i].Achievement.IsNextAvailable())
            {
                _items[i].RectTransform.SetAsFirstSibling();
            }
        }
    }

    private class AchievementItem
    {
        public Achievement Achievement;
        public RectTransform RectTransform;
    }
}
