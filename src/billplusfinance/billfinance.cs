namespace billplusfinance
{
    public partial class billfinance:BLL.BllDisposable
    {
    }
}
