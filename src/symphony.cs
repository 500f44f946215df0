using System.Windows;

namespace symphony
{
    public partial class symphony : BLL.BllDisposable
    {

    }
}
