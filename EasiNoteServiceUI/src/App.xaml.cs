using System.CodeDom.Compiler;
using System.Windows;
using System.Security.Permissions;


namespace EasiNote.Service.UI
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : System.Windows.Application
    {
    }
}
