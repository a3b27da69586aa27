// Stand-in for the WpfAnimatedGif package, which the NuGet registry here does not serve: only what
// IxveDex's MainWindow uses. It plays the frames of a GIF in an Image and raises AnimationCompleted
// when the passes that RepeatBehavior asks for have ended.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

[assembly: XmlnsDefinition("http://wpfanimatedgif.codeplex.com", "WpfAnimatedGif")]

namespace WpfAnimatedGif
{
    public static class ImageBehavior
    {
        public static readonly DependencyProperty RepeatBehaviorProperty = DependencyProperty.RegisterAttached(
            "RepeatBehavior", typeof(RepeatBehavior), typeof(ImageBehavior), new PropertyMetadata(new RepeatBehavior(1)));

        public static RepeatBehavior GetRepeatBehavior(DependencyObject image)
        {
            return (RepeatBehavior)image.GetValue(RepeatBehaviorProperty);
        }

        public static void SetRepeatBehavior(DependencyObject image, RepeatBehavior value)
        {
            image.SetValue(RepeatBehaviorProperty, value);
        }

        public static readonly RoutedEvent AnimationCompletedEvent = EventManager.RegisterRoutedEvent(
            "AnimationCompleted", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ImageBehavior));

        public static void AddAnimationCompletedHandler(DependencyObject image, RoutedEventHandler handler)
        {
            ((UIElement)image).AddHandler(AnimationCompletedEvent, handler);
        }

        /// <summary>
        /// Shows the frames of the GIF file behind the BitmapImage one after another, each for the
        /// delay the GIF gives it (100 ms when it gives none), and raises AnimationCompleted on the
        /// Image at the end.
        /// </summary>
        public static void SetAnimatedSource(Image image, ImageSource source)
        {
            var animation = new ObjectAnimationUsingKeyFrames { RepeatBehavior = GetRepeatBehavior(image) };
            var time = TimeSpan.Zero;
            var decoder = new GifBitmapDecoder(((BitmapImage)source).UriSource, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
            foreach (BitmapFrame frame in decoder.Frames)
            {
                animation.KeyFrames.Add(new DiscreteObjectKeyFrame(frame, KeyTime.FromTimeSpan(time)));
                object delay = ((BitmapMetadata)frame.Metadata)?.GetQuery("/grctlext/Delay");
                time += TimeSpan.FromMilliseconds(delay is ushort && (ushort)delay > 0 ? (ushort)delay * 10 : 100);
            }
            animation.Duration = time;
            animation.Completed += (sender, e) => image.RaiseEvent(new RoutedEventArgs(AnimationCompletedEvent, image));
            image.BeginAnimation(Image.SourceProperty, animation);
        }
    }
}
