/*
 * Hosts the tool's main window, which has a custom title bar with minimize, maximize and close
 * rectangles and a four-item menu of Borders. Clicking a menu item swaps one of four page
 * instances into the setMenuPageContent host. The TopMenuSelectID setter is the one place that
 * paints the selected menu Border, and the hover handlers read the same static brushes by
 * reference so they never repaint the selected item. Label texts are set once at construction
 * according to MLanguage.IsChinese. While IsUpdate is true, closing is intercepted and the user
 * must confirm before the process ends.
 */
using SBoxTool.UI;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace SBoxTool
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Static handle to the most recently constructed window, assigned in the constructor so
        /// other code can reach this instance without having it passed in.
        /// </summary>
        public static MainWindow Winself;

        /// <summary>
        /// 固件升级时禁止退出
        /// </summary>
        public bool IsUpdate { get; set; } //false

        public string FirmwarePath = "";

        public MainWindow()
        {
            // InitializeComponent must run first, because the TopMenuSelectID setter and the
            // content assignment below touch controls created from the XAML; the page fields
            // already exist, since field initializers run before the constructor body.
            InitializeComponent();
            Winself = this;
            // Paints the BaseInfo item as selected so that the highlight matches the page shown at
            // start-up.
            TopMenuSelectID = 1;
            this.setMenuPageContent.Content = this.S01baseinfo;

            LanguangeHint();

        }

        private void LanguangeHint()
        {
            // Each caption is set twice: the lbtip* label gets it on one line, and the lb* label
            // gets the same text split over two lines by \r\n.
            if (MLanguage.IsChinese)
            {
                this.lbDevInfo.Content = "SBox配置工具";
                this.lbtipBaseInfo.Content = "基本信息";
                this.lbBaseInfo.Content = "基本\r\n信息";
                this.lbtipSerial.Content = "串口参数";
                this.lbSerial.Content = "串口\r\n参数";
                this.lbtipRFParam.Content = "射频参数";
                this.lbRFParam.Content = "射频\r\n参数";
                  this.lbtipOrder.Content = "指令配置";
                this.lbOrder.Content = "指令\r\n配置";

            }
            else
            {
                this.lbDevInfo.Content = "SBoxTool";
                this.lbtipBaseInfo.Content = "BaseInfo";
                this.lbBaseInfo.Content = "Base\r\nInfo";
                this.lbtipSerial.Content = "Serial Param";
                this.lbSerial.Content = "Serial\r\nParam";
                this.lbtipRFParam.Content = "Radio-frequency param";
                this.lbRFParam.Content = "RF\r\nParam";
                this.lbtipOrder.Content = "Order Config";
                this.lbOrder.Content = "Order\r\nConfig";

            }
        }

        #region 界面元素坐标关系初始化

        /// <summary>
        /// Shared brushes serve both to paint menu items and, through reference comparison in the
        /// hover handlers, as the marker of the selected item; assigning fresh brush instances
        /// instead would defeat that check.
        /// </summary>
        private static Brush topMenuDefaultBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#3B5C89"));
        private static Brush topMenuSelectBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#248DFA"));
        private static Brush topMenuTriggerBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#5071A7"));
        private short _topMenuSelectID;
        /// <summary>
        /// 当前界面菜单对应的ID
        /// </summary>
        public short TopMenuSelectID
        {
            get {
                return this._topMenuSelectID;
            }
            set
            {
                // Values 1 to 4 give exactly one of the four Borders the select brush; any other
                // value, e.g. 0, resets all four to the default brush and leaves no item
                // highlighted.
                switch (value)
                {
                    case 1:
                        this.bord01BaseInfo.OpacityMask = topMenuSelectBrush;
                        this.bord02Serial.OpacityMask = topMenuDefaultBrush;
                        this.bord03RFParam.OpacityMask = topMenuDefaultBrush;
                        this.bord04Order.OpacityMask = topMenuDefaultBrush;

                        break;
                    case 2:
                        this.bord01BaseInfo.OpacityMask = topMenuDefaultBrush;
                        this.bord02Serial.OpacityMask = topMenuSelectBrush;
                        this.bord03RFParam.OpacityMask = topMenuDefaultBrush;
                        this.bord04Order.OpacityMask = topMenuDefaultBrush;

                        break;
                    case 3:

                        this.bord01BaseInfo.OpacityMask = topMenuDefaultBrush;
                        this.bord02Serial.OpacityMask = topMenuDefaultBrush;
                        this.bord03RFParam.OpacityMask = topMenuSelectBrush;
                         this.bord04Order.OpacityMask = topMenuDefaultBrush;

                        break;
                    case 4:
                        this.bord01BaseInfo.OpacityMask = topMenuDefaultBrush;
                        this.bord02Serial.OpacityMask = topMenuDefaultBrush;
                        this.bord03RFParam.OpacityMask = topMenuDefaultBrush;
                        this.bord04Order.OpacityMask = topMenuSelectBrush;

                        break;
                    default:
                        this.bord01BaseInfo.OpacityMask = topMenuDefaultBrush;
                        this.bord02Serial.OpacityMask = topMenuDefaultBrush;
                        this.bord03RFParam.OpacityMask = topMenuDefaultBrush;
                        this.bord04Order.OpacityMask = topMenuDefaultBrush;

                        break;
                }
                // The backing field is stored after repainting, so the getter returns whatever was
                // last set, including out-of-range values.
                this._topMenuSelectID = value;
            }
        }

        #endregion

        /// <summary>
        /// 导航各个界面
        /// </summary>
        public S01BaseInfo S01baseinfo = new S01BaseInfo();
        /// <summary>
        /// Each page is created once with the window and reused on every navigation, so values
        /// entered on a page survive switching away and back.
        /// </summary>
        public S02Serial S02serial = new S02Serial();
        public S03RFParam S03rfParam = new S03RFParam();
        public S04Order S04order = new S04Order();

        #region 窗体拖动时鼠标事件
        /// <summary>
        /// 拖动/单击标题栏
        /// </summary>
        private void Titlegrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                this.DragMove();//拖动窗体（前提窗体负有MouseLeftButtonDown事件）
            }
            catch { }//catch避免拖动未激活窗体时出错

        }
        /// <summary>
        /// 双击标题栏
        /// </summary>
        private void Titlegrid_MouseDown(object sender, MouseButtonEventArgs e)
        {
        }
        #endregion
        /// <summary>
        /// 最大化，还原，关闭窗口
        /// </summary>
        private void RecWinIco_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

            Rectangle rec = sender as Rectangle;
            // Dispatch goes by the Rectangle's Name, so these strings must match the x:Name values
            // in the XAML; an unmatched name does nothing, and the handler expects its sender to
            // be a Rectangle.
            switch (rec.Name)
            {
                case "recMinWin":
                    this.WindowState = System.Windows.WindowState.Minimized;
                    break;
                case "recMaxWin":
                    // Toggles: a maximized window goes back to Normal, and any other state becomes
                    // Maximized.
                    if (this.WindowState == System.Windows.WindowState.Maximized)
                    {
                        this.WindowState = System.Windows.WindowState.Normal;
                    }
                    else
                    {
                        this.WindowState = System.Windows.WindowState.Maximized;

                    }
                    break;
                case "recCloseWin":
                    // Close raises Window_Closing, where an ongoing firmware update can still
                    // cancel it.
                    this.Close();
                    break;
                default:
                    break;
            }

        }

        #region 界面菜单鼠标经过，离开，按下

        private void BorderBack_MouseEnter(object sender, MouseEventArgs e)
        {
            (sender as Border).Background = new SolidColorBrush(
                          (Color)ColorConverter.ConvertFromString("#EDEDED"));
            // Brush has no == overload, so this compares references: only an item whose mask is
            // the shared select brush keeps it, and any other item gets the hover brush.
            if (((sender as Border).OpacityMask != topMenuSelectBrush))
            {
                (sender as Border).OpacityMask = topMenuTriggerBrush;
            }
        }

        private void BorderBack_MouseLeave(object sender, MouseEventArgs e)
        {
            (sender as Border).Background = new SolidColorBrush();
            if (((sender as Border).OpacityMask != topMenuSelectBrush))
            {
                (sender as Border).OpacityMask = topMenuDefaultBrush;
            }


        }

        private void BorderBack_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Border bd = sender as Border;
            // Dispatch is by Border name, as with the title-bar rectangles; each case sets the ID
            // before swapping content so the highlight and the page change together.
            switch (bd.Name)
            {
                case "bord01BaseInfo":

                    this.TopMenuSelectID = 1;
                    this.setMenuPageContent.Content = this.S01baseinfo;
                    break;
                case "bord02Serial":
                    this.TopMenuSelectID = 2;
                    this.setMenuPageContent.Content = this.S02serial;
                    break;
                case "bord03RFParam":
                    this.TopMenuSelectID = 3;
                    this.setMenuPageContent.Content = this.S03rfParam;
                    break;
                case "bord04Order":
                    this.TopMenuSelectID = 4;
                    this.setMenuPageContent.Content = this.S04order;
                    break;
                    default:
                    break;
            }

        }

        private void recHelp_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

            // Shown with ShowDialog, so the main window stays blocked until the version dialog is
            // closed.
            MsgVersion version = new MsgVersion();
            version.ShowDialog();
        }
        #endregion
        #region 关闭窗口的处理
        /// <summary>
        /// 退出@关闭
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Without an update in progress the close goes ahead with no prompt.
            if (this.IsUpdate)
            {
                // Confirming calls Environment.Exit(0), which ends the whole process at once
                // rather than just this window; declining sets e.Cancel so the window stays open.
                if (MsgHint.Show("当前正处于固件升级的过程中，请确认是否退出？", "警告", MessageBoxButton.YesNo)) System.Environment.Exit(0);
                else e.Cancel = true;
            }
        }
        #endregion
    }
}
