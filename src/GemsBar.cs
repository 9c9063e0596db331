/*
 * Money bar bound to the gems currency code, showing a count of "0" at init.
 */
using UI;

class GemsBar : MoneyBarBase
{
    // Protected

    protected override void Init()
    {
        base.Init();
        
        this.CountText.text = "0";
        this.ChangeCode(((int)ServerData.ServerMoneyType.Gems).ToString(), update: false);
    }
}
