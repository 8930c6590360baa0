using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;


namespace BellaTo
{
    /// <summary>
    /// WaitingAnimation.xaml 的交互逻辑
    /// </summary>
    public partial class WaitingAnimation : UserControl
    {
        /// <summary>
        /// Each style maps to one image brush resource in the switch of StartAnimation, so a
        /// new style needs both a case there and a matching resource.
        /// </summary>
        public enum WattingStyle
        {
            BlackLarge,
            BlackMedium,
            BlackSmall,
            WhiteMedium
        }
        private WattingStyle _Type;
        private Grid _gd_TranBox;
        private TranslateTransform _translate;
        private System.Threading.Timer _timer;

        public ResourceDictionary m_pBrandResource
        {
            get { return _pBrandResource; }
        }
        private ResourceDictionary _pBrandResource = new ResourceDictionary();

        private static WaitingAnimation _pWaitingAnimation = null;
        private static object _pInstanceLock = new object();



        public WattingStyle Type
        {
            set { _Type = value; }
            get { return _Type; }
        }

        public WaitingAnimation()
        {
            InitializeComponent();
        }



        private double rate = 1; //屏幕分辨率缩放比率

        /// <summary>
        /// The brush image is treated as a horizontal strip of square frames, each as wide as the
        /// image is high. The control shows one frame, and the timer slides the strip left one
        /// frame per tick.
        /// </summary>
        public void StartAnimation(WattingStyle Style)
        {
            _gd_TranBox = new Grid();
            Grid origin = new Grid();
            ImageBrush imgWaiting = new ImageBrush();

            // A style with no case leaves a brush with no ImageSource, and the sizing below then
            // throws. FindResource also throws when the key is missing.
            switch (Style)
            {
                case WattingStyle.BlackLarge:
                    imgWaiting = this.FindResource("Waiting_Black_32") as ImageBrush;
                    break;
                case WattingStyle.BlackMedium:
                    imgWaiting = this.FindResource("Waiting_Black_24") as ImageBrush;
                    break;
                case WattingStyle.BlackSmall:
                    imgWaiting = this.FindResource("Waiting_Black_20") as ImageBrush;
                    break;
                case WattingStyle.WhiteMedium:
                    imgWaiting = this.FindResource("Waiting_White_24") as ImageBrush;
                    break;
            }
            // The width also comes from the image height, so the visible window is one square
            // frame.
            this.Height = imgWaiting.ImageSource.Height / rate;
            this.Width = imgWaiting.ImageSource.Height / rate;
            InitializeComponent();
            gd_Box.Width = imgWaiting.ImageSource.Width / rate;
            gd_Box.Height = imgWaiting.ImageSource.Height / rate;
            origin.Background = imgWaiting;

            _translate = new TranslateTransform();
            _translate.X = 0;
            _gd_TranBox.RenderTransform = _translate;

            _gd_TranBox.Children.Add(origin);
            gd_Box.Children.Add(_gd_TranBox);

            System.Threading.TimerCallback timerDelegate = new System.Threading.TimerCallback(Update);
            _timer = new System.Threading.Timer(timerDelegate);
            // Integer math gives 300 / 20 * 3 = 45 ms per frame, and the first tick fires at once.
            _timer.Change(0, 300 / 20 * 3);
        }



        /// <summary>
        /// This runs on a thread-pool thread, so the transform is changed only through the
        /// dispatcher. For example, with a 240-wide strip and a 24-wide frame, X steps 0, -24 …
        /// -216, and the next step to -240 resets it to 0, giving 10 frames.
        /// </summary>
        private void Update(object state)
        {
            Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (_translate.X - this.Width <= -gd_Box.Width) { _translate.X = 0; return; }

                    _translate.X -= this.Width;

                }));
        }


        /// <summary>
        /// Loaded can fire again when the control re-enters the tree. The null check builds the
        /// strip only once; a later Loaded starts the timer that Unloaded stopped again.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (_gd_TranBox == null)
            {
                StartAnimation(_Type);
            }
            else if (_timer != null)
            {
                _timer.Change(0, 300 / 20 * 3);
            }
        }

        /// <summary>
        /// Out of the tree, or with its window closed, the control stops its timer, so it neither
        /// ticks on nor is kept alive by it.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if (_timer != null)
            {
                _timer.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
            }
        }
    }


}
