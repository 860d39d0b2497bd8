// Stand-in for OxyPlot's WPF package (OxyPlot.Wpf, its PlotView control), which no package registry here serves.
// It shows an OxyPlot PlotModel: OxyPlot.SkiaSharp's PNG exporter draws the model and the picture is shown in an Image.
// It has no mouse tracker, zoom or pan.
using System;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using OxyPlot;
using PngExporter = OxyPlot.SkiaSharp.PngExporter;

namespace PlotViewStub
{
    /// <summary>
    /// WPF control that shows the PlotModel set in <see cref="Model"/> and draws it again whenever the
    /// model's InvalidatePlot is called (the model reaches the control through <see cref="IPlotView"/>)
    /// or the control changes size.
    /// </summary>
    public class PlotView : ContentControl, IPlotView
    {
        #region Fields
            /// <summary>
            /// The model property; a presenter's view model hands its PlotModel here by binding.
            /// </summary>
            public static readonly DependencyProperty ModelProperty =
                DependencyProperty.Register("Model", typeof(PlotModel), typeof(PlotView),
                    new PropertyMetadata(null, OnModelChanged));

            private readonly Image _image = new Image { Stretch = Stretch.Fill };
            private readonly IController _controller = new PlotController();
            private PlotModel _attachedModel;
            private int _renderPending;
        #endregion

        #region Public members
            /// <summary>
            /// Default constructor.
            /// </summary>
            public PlotView()
            {
                Content = _image;
                Loaded += (s, e) => { AttachModel(Model); InvalidatePlot(true); };
                Unloaded += (s, e) => AttachModel(null);
                SizeChanged += (s, e) => InvalidatePlot(false);
            }

            /// <summary>
            /// The plot model shown.
            /// </summary>
            public PlotModel Model
            {
                get { return (PlotModel)GetValue(ModelProperty); }
                set { SetValue(ModelProperty, value); }
            }

            /// <summary>
            /// Draws the model again. May be called from any thread: the drawing is queued to the
            /// control's dispatcher, and calls made while one is queued share it.
            /// </summary>
            public void InvalidatePlot(bool updateData = true)
            {
                if (Interlocked.Exchange(ref _renderPending, 1) == 1)
                {
                    return;
                }
                Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(Render));
            }
        #endregion

        #region IPlotView Members
            /// <summary>
            /// The model shown.
            /// </summary>
            public PlotModel ActualModel
            {
                get { return _attachedModel; }
            }

            Model IView.ActualModel
            {
                get { return _attachedModel; }
            }

            /// <summary>
            /// A default controller; the stand-in passes it no input.
            /// </summary>
            public IController ActualController
            {
                get { return _controller; }
            }

            /// <summary>
            /// The area the plot is drawn in.
            /// </summary>
            public OxyRect ClientArea
            {
                get { return new OxyRect(0, 0, ActualWidth, ActualHeight); }
            }

            /// <summary>
            /// Puts text on the clipboard.
            /// </summary>
            public void SetClipboardText(string text)
            {
                Clipboard.SetText(text);
            }

            /// <summary>
            /// No tracker is shown by the stand-in.
            /// </summary>
            public void HideTracker()
            {
            }

            /// <summary>
            /// No tracker is shown by the stand-in.
            /// </summary>
            public void ShowTracker(TrackerHitResult trackerHitResult)
            {
            }

            /// <summary>
            /// No cursor change in the stand-in.
            /// </summary>
            public void SetCursorType(CursorType cursorType)
            {
            }

            /// <summary>
            /// No zoom rectangle in the stand-in.
            /// </summary>
            public void HideZoomRectangle()
            {
            }

            /// <summary>
            /// No zoom rectangle in the stand-in.
            /// </summary>
            public void ShowZoomRectangle(OxyRect rectangle)
            {
            }
        #endregion

        #region Private members
            private static void OnModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
            {
                PlotView view = (PlotView)d;
                if (view.IsLoaded)
                {
                    view.AttachModel((PlotModel)e.NewValue);
                }
                view.InvalidatePlot(true);
            }

            /// <summary>
            /// Hooks the model to this control, so that PlotModel.InvalidatePlot reaches it, and
            /// unhooks the one shown before.
            /// </summary>
            private void AttachModel(PlotModel model)
            {
                if (ReferenceEquals(model, _attachedModel))
                {
                    return;
                }
                if (_attachedModel != null)
                {
                    ((IPlotModel)_attachedModel).AttachPlotView(null);
                }
                _attachedModel = model;
                if (model != null)
                {
                    ((IPlotModel)model).AttachPlotView(this);
                }
            }

            /// <summary>
            /// Exports the model to a PNG of the control's size and shows it.
            /// </summary>
            private void Render()
            {
                Interlocked.Exchange(ref _renderPending, 0);
                PlotModel model = _attachedModel;
                int width = (int)ActualWidth;
                int height = (int)ActualHeight;
                if (model == null || width <= 0 || height <= 0)
                {
                    _image.Source = null;
                    return;
                }

                MemoryStream stream = new MemoryStream();
                lock (model.SyncRoot)
                {
                    new PngExporter { Width = width, Height = height, Dpi = 96 }.Export(model, stream);
                }
                stream.Position = 0;

                BitmapImage bitmap = new BitmapImage();
                bitmap.BeginInit();
                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                bitmap.StreamSource = stream;
                bitmap.EndInit();
                bitmap.Freeze();
                _image.Source = bitmap;
            }
        #endregion
    }
}
