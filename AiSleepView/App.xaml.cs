namespace AiSleepView
{
    /// <summary>
    /// App.xaml の相互作用ロジック。MainWindow は App.xaml の StartupUri で開く。
    /// </summary>
    public partial class App : System.Windows.Application
    {
    }
}
