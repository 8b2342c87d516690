/*
 * Defines the WPF application class; its constructor adds no startup behavior.
 */
namespace EQCViewer {
    public partial class App : System.Windows.Application {
        public App() {
        }
    }
}
