using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace BellaTo
{
    /// <summary>
    /// Shows one tutorial page at a time in a grid and slides to the next one every interval. A
    /// row of page markers at the bottom of the grid shows the current page at full opacity.
    /// </summary>
    public class ShiftTile
    {
        private Grid _gdContainer;
        private TimeSpan _tsSlide;
        private string _strPageOnStyle;
        private DispatcherTimer _pTimer;
        private StackPanel _spPages;
        private List<UIElement> _lTiles = new List<UIElement>();
        private int _iCurrent = 0;

        public void Initialize(Grid container, TimeSpan slideDuration, TimeSpan interval, string pageOnStyle)
        {
            _gdContainer = container;
            _gdContainer.ClipToBounds = true;
            _tsSlide = slideDuration;
            _strPageOnStyle = pageOnStyle;

            _spPages = new StackPanel();
            _spPages.Orientation = Orientation.Horizontal;
            _spPages.HorizontalAlignment = HorizontalAlignment.Center;
            _spPages.VerticalAlignment = VerticalAlignment.Bottom;
            _gdContainer.Children.Add(_spPages);

            _pTimer = new DispatcherTimer();
            _pTimer.Interval = interval;
            _pTimer.Tick += (sender, e) => MoveTile();
        }

        /// <summary>
        /// Pages are shown in the order they are added; the markers stay above them.
        /// </summary>
        public void Add(UIElement tile)
        {
            tile.RenderTransform = new TranslateTransform();
            tile.Visibility = Visibility.Collapsed;
            _lTiles.Add(tile);
            _gdContainer.Children.Insert(_gdContainer.Children.Count - 1, tile);

            Image marker = new Image();
            marker.Style = (Style)Application.Current.FindResource(_strPageOnStyle);
            marker.Margin = new Thickness(3);
            _spPages.Children.Add(marker);
        }

        public void StartTileShift()
        {
            if (_lTiles.Count == 0)
                return;
            _iCurrent = 0;
            _lTiles[0].Visibility = Visibility.Visible;
            UpdateMarkers();
            _pTimer.Start();
        }

        public void SuspendTileShift()
        {
            _pTimer.Stop();
        }

        /// <summary>
        /// The next slide comes a full interval after this call.
        /// </summary>
        public void ContinueTileShift()
        {
            _pTimer.Stop();
            _pTimer.Start();
        }

        public void MoveTile()
        {
            Shift(1);
        }

        public void MoveTileReverse()
        {
            Shift(-1);
        }

        /// <summary>
        /// The current page slides out on one side while the next slides in from the other: to
        /// the left for the next page, to the right for the previous one, wrapping at both ends.
        /// </summary>
        private void Shift(int step)
        {
            if (_lTiles.Count < 2)
                return;

            int next = (_iCurrent + step + _lTiles.Count) % _lTiles.Count;
            double width = _gdContainer.ActualWidth;
            UIElement leaving = _lTiles[_iCurrent];
            UIElement coming = _lTiles[next];

            DoubleAnimation slideOut = new DoubleAnimation(0, -step * width, _tsSlide);
            slideOut.Completed += (sender, e) =>
            {
                if (_lTiles[_iCurrent] != leaving)
                    leaving.Visibility = Visibility.Collapsed;
            };
            leaving.RenderTransform.BeginAnimation(TranslateTransform.XProperty, slideOut);

            coming.Visibility = Visibility.Visible;
            coming.RenderTransform.BeginAnimation(TranslateTransform.XProperty, new DoubleAnimation(step * width, 0, _tsSlide));

            _iCurrent = next;
            UpdateMarkers();
        }

        private void UpdateMarkers()
        {
            for (int i = 0; i < _spPages.Children.Count; i++)
            {
                _spPages.Children[i].Opacity = (i == _iCurrent) ? 1.0 : 0.4;
            }
        }
    }
}
