using RalreRel.Views.Converters;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CallaDex;
using Plugin.CurrentActivity;
using Xamarin.Auth;
using RalreRelClasses;
using RalreRel.Activities;

namespace RalreRel.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CompetitionDetailPage : ContentPage
    {
        public CompetitionDetailPage()
        {
            InitializeComponent();
        }

        private Color GetStaticColor(string key)
        {
            // Looks in the page's resources first, then the application's. A key missing from both
            // makes the indexer throw, and a value that is not a Color fails the cast.
            if (Resources != null && Resources.TryGetValue(key, out object value))
                return (Color)value;
            return (Color)Application.Current.Resources[key];
        }

        private DataTemplate CreateCommentTemplate()
        {
            // The factory runs once per displayed item, so each card gets its own controls and tap
            // recognizer. Colors are copied in as fixed values at that moment, while styles are
            // dynamic resources and follow later changes.
            return new DataTemplate(() =>
            {
                var frame = new Frame
                {
                    HasShadow = true,
                    CornerRadius = 5f,
                    OutlineColor = GetStaticColor("BorderFrame"),
                    Margin = new Thickness(0, 5, 0, 5),
                    Padding = new Thickness(5, 0, 5, 0),
                    BackgroundColor = GetStaticColor("BackgroundFrame")
                };

                var stack = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    Padding = new Thickness(0),
                    VerticalOptions = LayoutOptions.FillAndExpand
                };

                var grid = new Grid
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                // Author and date split the width left after the icon equally: on a 300-unit row
                // with a 24-unit icon, each gets 138.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                var authorLabel = new Label();
                // This is a nested path, so a null author leaves the label empty instead of
                // failing.
                authorLabel.SetBinding(Label.TextProperty, "author.nickname");
                authorLabel.LineBreakMode = LineBreakMode.TailTruncation;
                authorLabel.SetDynamicResource(VisualElement.StyleProperty, "ListItemTextStyle");
                // This local size takes precedence over any font size that ListItemTextStyle sets.
                authorLabel.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
                authorLabel.VerticalOptions = LayoutOptions.Start;
                authorLabel.HorizontalTextAlignment = TextAlignment.Start;
                authorLabel.TextColor = GetStaticColor("StandardTextColor");
                Grid.SetRow(authorLabel, 0);
                Grid.SetColumn(authorLabel, 0);
                grid.Children.Add(authorLabel);

                var dateLabel = new Label();
                dateLabel.SetBinding(Label.TextProperty, "post_date_converted_in_local_time");
                dateLabel.LineBreakMode = LineBreakMode.WordWrap;
                dateLabel.SetDynamicResource(VisualElement.StyleProperty, "ListItemTextStyle");
                dateLabel.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
                dateLabel.HorizontalTextAlignment = TextAlignment.End;
                dateLabel.TextColor = GetStaticColor("StandardTextColor");
                Grid.SetRow(dateLabel, 0);
                Grid.SetColumn(dateLabel, 1);
                grid.Children.Add(dateLabel);

                var reportImage = new Image
                {
                    Source = ImageSource.FromFile("Warning.png"),
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetRow(reportImage, 0);
                Grid.SetColumn(reportImage, 2);
                var reportTap = new TapGestureRecognizer();
                // Every card wires the same handler, so the tapped comment can only be told apart
                // through the sender.
                reportTap.Tapped += OnImageReportComment_Clicked;
                reportImage.GestureRecognizers.Add(reportTap);
                grid.Children.Add(reportImage);

                stack.Children.Add(grid);

                var messageLabel = new Label();
                messageLabel.SetBinding(Label.TextProperty, "message");
                messageLabel.LineBreakMode = LineBreakMode.WordWrap;
                messageLabel.SetDynamicResource(VisualElement.StyleProperty, "ListItemTextStyle");
                messageLabel.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
                messageLabel.VerticalOptions = LayoutOptions.Start;
                messageLabel.HorizontalTextAlignment = TextAlignment.Start;
                messageLabel.TextColor = GetStaticColor("StandardTextColor");
                stack.Children.Add(messageLabel);

                frame.Content = stack;
                return frame;
            });
        }
    }
}
