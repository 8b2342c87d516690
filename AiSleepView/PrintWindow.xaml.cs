/*
 * Shows a print preview in a frame and prints it to the default printer. ButtonName must be set
 * before the frame loads. mainFrame_Loaded uses it to pick one of three pages, then stores that
 * page's grids and an orientation flag. btnPrint_Click reads those fields, so it depends on the
 * load step having run. It moves each target grid onto its own FixedPage and writes the resulting
 * document on A4 paper.
 */
using System.CodeDom.Compiler;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;

namespace AiSleepView
{
    /// <summary>
    /// PrintWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class PrintWindow : Window
    {
        //インスタンス宣言

        const int HELP_PAGE_COUNT = 1;
        /// <summary>
        /// 1 means landscape and 0 means portrait. It is read twice when printing: once for the
        /// ticket orientation and once for the page size.
        /// </summary>
        int orientation = 0;

        /// <summary>
        /// Parallel per-page arrays. The length of printMainGrid sets the page count, so
        /// printTargetGrid needs at least as many entries.
        /// </summary>
        Grid[] printMainGrid;
        Grid[] printTargetGrid;

        /// <summary>
        /// Set only for details printing, so its navigation buttons can be hidden before printing.
        /// It stays null for the other two modes.
        /// </summary>
        DetailsPage printDetailsPage;


        /// <summary>
        /// A null value makes Equals throw in mainFrame_Loaded. A name other than the three handled
        /// ones leaves the grid arrays null.
        /// </summary>
        private string _buttonName;
        public string ButtonName
        {
            set { this._buttonName = value; }
            get { return this._buttonName; }
        }

        #region コンストラクタ

        public PrintWindow()
        {
            
            InitializeComponent();

        }

        #endregion

        private void mainFrame_Loaded(object sender, RoutedEventArgs e)
        {

            //帳票印刷なら
            if (_buttonName.Equals("ReportPrint"))
            {
                PrintReportPage reportPage = new PrintReportPage();

                //リストを画面にセットして表示可能にする。
                this.mainFrame.NavigationService.Navigate(reportPage);

                //Page番号を取得して横向きか縦向きかを設定
                orientation = 1;
                printMainGrid = reportPage.PrintMainGrid;
                printTargetGrid = reportPage.PrintTargetGrid;

            }
            //ヘルプなら
            else if (_buttonName.Equals("HelpPrint"))
            {

                PrintHelpPage helpPage = new PrintHelpPage();
                
                this.mainFrame.NavigationService.Navigate(helpPage);
                orientation = 0;

                // The help page has a single printable page, so both arrays hold one grid each.
                printMainGrid = new Grid[HELP_PAGE_COUNT];
                printMainGrid[0] = helpPage.gd_main1;

                printTargetGrid = new Grid[HELP_PAGE_COUNT];
                printTargetGrid[0] = helpPage.gd_target1;

            }
            else if (_buttonName.Equals("DetailsPrint"))
            {
                printDetailsPage = new DetailsPage();
                this.mainFrame.NavigationService.Navigate(printDetailsPage);
                orientation = 1;

                printMainGrid = printDetailsPage.DetailsMainGrid;
                printTargetGrid = printDetailsPage.DetailsTargetGrid;


            }

        }

        /// <summary>戻るボタン: ウインドウを閉じる</summary>
        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            //印刷前確認ダイアログを表示
            MessageBoxResult dlg_result = MessageBox.Show("印刷を実行しますか？", "確認", MessageBoxButton.YesNo, MessageBoxImage.Asterisk);

            //「はい」が押されたら印刷を実行する
            if (dlg_result == MessageBoxResult.Yes)
            {

                Close();

                //印刷を実行する
                LocalPrintServer localPrintServer = null;
                PrintQueue printQue = null;
                try
                {

                    localPrintServer = new LocalPrintServer();
                    printQue = localPrintServer.DefaultPrintQueue;
                    // The writer and the ticket both come from the same default queue, so the
                    // ticket settings apply to that printer.
                    XpsDocumentWriter xpsDocWriter = PrintQueue.CreateXpsDocumentWriter(printQue);
                    PrintTicket printTicket = printQue.DefaultPrintTicket;
                    printTicket.PageMediaSize = new PageMediaSize(PageMediaSizeName.ISOA4);
                    if (orientation == 1)
                    {
                        printTicket.PageOrientation = PageOrientation.Landscape;
                    }
                    else
                    {
                        printTicket.PageOrientation = PageOrientation.Portrait;
                    }


                    //帳票を作成
                    var fixedDoc = new FixedDocument();

                    if (printDetailsPage != null)
                    {
                        printDetailsPage.bt_Prev.Visibility = Visibility.Hidden;
                        printDetailsPage.bt_Next.Visibility = Visibility.Hidden;
                    }

                    //ページ数に応じて印刷フォーマットにグリッドを貼り付けていく
                    int printCount = printMainGrid.Length;
                    for (int i = 0; i < printCount; i++)
                    {
                        //1ページ分を作成

                        var myFixedPage = new FixedPage();

                        //横向き印刷なので横幅を広くしておく
                        if (orientation == 1)
                        {
                            // At 96 units per inch, 1122.24 x 793.92 is 11.69 x 8.27 inches, which
                            // is A4 landscape. Portrait pages keep FixedPage's default size.
                            myFixedPage.Width = 1122.24d;
                            myFixedPage.Height = 793.92d;

                        }

                        // A WPF element can have only one parent. Clearing the main grid's
                        // children detaches the target grid if it sits there, so Add below does
                        // not throw. The grid then no longer appears on the preview page.
                        printMainGrid[i].Children.Clear();
                        myFixedPage.Children.Add(printTargetGrid[i]);

                        //ページを差し込む
                        var myPageContent = new PageContent();
                        myPageContent.Child = myFixedPage;
                        fixedDoc.Pages.Add(myPageContent);
                    }
                    //印刷を実行
                    xpsDocWriter.Write(fixedDoc, printTicket);
                }
                catch (System.Exception ex)
                {
                    // Any failure, including a missing default printer, is only reported as a
                    // message. Nothing is printed in that case.
                    MessageBox.Show(ex.Message);
                }
                finally
                {
                    // 印刷システムのハンドルを解放する
                    if (printQue != null) printQue.Dispose();
                    // The finally block runs on success and on failure, so both print-system
                    // objects are always released.
                    if (localPrintServer != null) localPrintServer.Dispose();
                }
            }
        }
    }
}
