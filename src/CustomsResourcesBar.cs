/*
 * Shows one selected currency amount plus a drop-down list holding one row per currency type
 * flagged ShowInList. Init builds the rows and restores the last choice from PlayerPrefs. Clicking
 * a row switches this bar's code and icon and hides the list. The list is also hidden whenever a
 * screen opens or closes, its height is recomputed from the row count, and OnDestroy saves the
 * current code for the next session.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using ServerData;
using UnityEngine;
using UnityEngine.UI;

class CustomsResourcesBar : MoneyBarBase
{
	public GameObject ResourcesList;
    public GameObject ItemPrefab;
    public Transform ItemsRoot;
    /// <summary>
    /// PlayerPrefs key holding the code that was selected when the bar was last destroyed; Init
    /// reads it back.
    /// </summary>
    readonly string PREF_NAME = "CustomsResourcesBar.Current";

    private Yarx.CompositeDisposable _subscriptions;

	public int ItemHeight;

	private void Start()
	{
		base.Start();
	    ResourcesList.SetActive(false);
		UpdateHeigth();
	    // Both the opened and the closed screen events route to OnScreenClosed, so any screen
	    // change closes the list.
	    _subscriptions = new Yarx.CompositeDisposable
	    {
	        CommandsStreams.Main.Subscribe<ScreenType>("UIManager.screenClosed", OnScreenClosed),
	        CommandsStreams.Main.Subscribe<ScreenType>("UIManager.screenOpened", OnScreenClosed)
	    };
	}
    private class ItemIcon
    {
        public string Code;
        public Sprite Icon;
    }
    List<ItemIcon> Icons = new List<ItemIcon>();

    protected override void Init()
    {
        var types = ServerData.Storage.GetStorage().MoneyTypes.Values.Where(x => x.ShowInList).ToList();
        types.Sort();

        foreach (var type in types)
        {
            var code = type.Code.ToString();
            var item = Object.Instantiate(ItemPrefab, ItemsRoot, false);
            item.name += " " + code;
            item.transform.localScale = Vector3.one;
            var money = item.GetComponent<MoneyBarBase>();
            money.ChangeCode(code, false);
            Icons.Add(new ItemIcon() { Code = code, Icon = ServerData.StorageAtlasExt.LoadSmallIcon(code) });
            // Finds the entry just added for this code; the click handler below captures it so a
            // click copies that sprite onto the bar itself.
            var icon = Icons.Find(x => x.Code == code);
            if (icon != null)
                money.Image.sprite = icon.Icon;
            var button = item.GetComponent<Button>();
            button.onClick.AddListener(() =>
            {
                if (icon != null)
                    Image.sprite = icon.Icon;
                ChangeCode(code, true);
                ResourcesList.SetActive(false);
            });
        }

        if (types.Count > 0)
        {
            var code = PlayerPrefs.GetString(PREF_NAME, types[0].Code.ToString());
            var gold = ServerData.Storage.GetStorage().MoneyTypes.Values.FirstOrDefault(x => x.Code.ToString() == code);
            // Falls back to the first listed type when the saved code matches no money type or
            // names one that is hidden from the list.
            if (gold == null || !gold.ShowInList)
                code = types.First().Code.ToString();
            ChangeCode(code, true);
            var icon = Icons.Find(x => x.Code == code);
            if (icon != null)
                Image.sprite = icon.Icon;
        }
        UpdateHeigth();
    }
    
    public void OnClick()
    {
        ResourcesList.SetActive(!ResourcesList.activeSelf);
    }

    private void OnDestroy()
    {
        base.OnDestroy();
        PlayerPrefs.SetString(PREF_NAME, Code);
        PlayerPrefs.Save();
        ItemsRoot.DestroyAllChilds(input => input.GetComponent<MoneyBarBase>() != null);
        Utils.DisposeAndSetNull(ref _subscriptions);
    }

    void UpdateHeigth()
    {
        var rect = (RectTransform)ResourcesList.transform;
        var count = ItemsRoot.CountAllChilds(input => input.GetComponent<MoneyBarBase>() != null);
        var group = ItemsRoot.GetComponent<VerticalLayoutGroup>();
        // Height is the row heights plus the gaps between rows plus vertical padding, floored at
        // zero. Example: 3 rows of 40 with spacing 4 and padding 10 top and bottom give 8 + 20 +
        // 120 = 148.
        var hsum = System.Math.Max(0, group.spacing * (count - 1) + @group.padding.bottom + @group.padding.top+count * ItemHeight);
        rect.sizeDelta = new Vector2(rect.sizeDelta.x, hsum);
    }

    private void OnScreenClosed(ScreenType screenType)
    {
        ResourcesList.SetActive(false);
    }
}
