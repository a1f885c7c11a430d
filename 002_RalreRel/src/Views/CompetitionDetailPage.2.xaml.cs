using CallaDex;
using CallaDex.Data.CompetitionData;
using CallaDex.Data.OfficialData;
using RalreRel.Models;
using RalreRel.Services;
using RalreRel.Services.OfficialServices;
using RalreRel.ViewModels;
using RalreRel.Views.Converters;
using RalreRel.Views.Templates;
using Mapsui.Geometries;
using Plugin.CurrentActivity;
using Rg.Plugins.Popup.Services;
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace RalreRel.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CompetitionDetailPage : ContentPage
    {
        /// <summary>
        /// Holds the view model created in the constructor. It stays null when another page
        /// instance is still loading, and every handler below dereferences it.
        /// </summary>
        CompetitionDetailViewModel viewModel;
        Position PosOfTown;
        Page _self;
        /// <summary>
        /// This flag is shared by all instances of the page. While it is true, a new page skips
        /// creating its view model, so that page has no binding context and no refresh.
        /// </summary>
        static bool waitingForRefresh = false;

        //Controles nommes de la page
        Label LabelOfficialSite;
        Label LabelEngagementSite;
        Button ButtonViewPosTownOnMap;
        Button ButtonEditCompetition;
        Button ButtonReport;
        Entry EntryComment;
        Button SendCommentButton;

        /// <summary>
        /// Constructeur de la page de details d'une competition
        /// </summary>
        public CompetitionDetailPage(long idCompetition)
        {
            InitializeComponent();
            _self = this;
            if (!waitingForRefresh)
            {
                // The flag is cleared right after StartRefresh returns control at its first await.
                // It therefore only guards the synchronous part of construction and does not cover
                // the download.
                waitingForRefresh = true;
                if (OfflineCompetDirectoryServices.CompetitionDetailsIsAvailable(idCompetition))
                {
                    // The offline copy of the details is shown at once, and StartRefresh then
                    // reloads it over the network.
                    BindingContext = viewModel = new CompetitionDetailViewModel(OfflineCompetDirectoryServices.GetDetailsOfCompetitionId(idCompetition));
                    StartRefresh();
                    waitingForRefresh = false;
                }
                else
                {
                    // No offline copy exists, so the view model is built from the id alone. The
                    // page stays empty until the network load completes.
                    LocalPresenceToast.ShowToast(RalreRel.AppResources.NetworkConnectionIsRequired + "...", 2500);

                    BindingContext = viewModel = new CompetitionDetailViewModel(idCompetition);
                    StartRefresh();
                    waitingForRefresh = false;
                }
            }
        }
        


        /// <summary>
        /// This is async void, so an exception thrown after the await is not seen by the
        /// constructor. The town lookup runs only after the load, because it needs
        /// CompetitionDetail.
        /// </summary>
        async void StartRefresh()
        {
            //On fait patienter jusqu'a la fin du telechargement des données de la compet
            await viewModel.ExecuteLoadItemsCommand();

            // The list is cleared first so that a repeated refresh does not duplicate comments. A
            // null Comments collection leaves the list empty.
            viewModel.CommentList.Clear();
            if (viewModel.Comments != null)
            {
                foreach (Comment_v2 comment in viewModel.Comments)
                {
                    viewModel.CommentList.Add(comment);
                }
            }

            //Chargement de la localisation de la ville et affichage:
            Localisation localisation = TownPositionDirectoryServices.GetTownPosition(viewModel.CompetitionDetail.CompetitionEntity.code_insee);

            if (localisation != null)
            {
                // The map button appears only once a position is known. In the other branch it
                // keeps whatever visibility its binding gives it.
                PosOfTown = new Position(localisation.Latitude, localisation.Longitude);
                ButtonViewPosTownOnMap.IsVisible = true;
            }
            else
            {
                //La mise a jour de la localisation se lance en parallele
                if (!TownPositionDirectoryServices.UpdatingLocalisation)
                {
                    // The static flag is set before the task starts, so a second page opened
                    // meanwhile does not launch a second update. This page does not pick up the
                    // result; the position shows the next time the page is opened.
                    TownPositionDirectoryServices.UpdatingLocalisation = true;
                    Task.Run(async () =>
                    {
                        await TownPositionDirectoryServices.UpdatePositions(OfflineCompetDirectoryServices.GetCompetitionList());
                    });
                }
            }
        }

        /// <summary>
        /// Lors de la sélection d'un e competition dans la liste, on affiche ses details
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        async void OnTrialSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing SelectedItem below raises this event again with a null item, and this check
            // ignores that second event.
            var trial = e.SelectedItem as CompetitionDetail;
            if (trial == null)
                return;

            //Affichage de la page suvainte
            await Navigation.PushAsync(new TrialDetailPage(trial));

            //On deselectionne l'élément seléctionné
            ((ListView)sender).SelectedItem = null;
        }


        /// <summary>
        /// Quand on tape dans les champs web
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void OnOfficialURLTapGestureEvent(object sender, EventArgs e)
        {
            if (viewModel.IsExternalURL)
            {
                // IsExternalURL chooses between the system browser and the in-app WebPage. It
                // applies to both links. new Uri throws if OfficialUrl is not an absolute URI.
                Device.OpenUri(new Uri(viewModel.OfficialUrl));
            }
            else
            {
                Navigation.PushAsync(new WebPage(viewModel.OfficialUrl));
            }
        }

        /// <summary>
        /// Quand on tape dans les champs web
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void OnEngagementURLTapGestureEvent(object sender, EventArgs e)
        {
            if (viewModel.IsExternalURL)
            {
                Device.OpenUri(new Uri(viewModel.EngagementURL));
            }
            else
            {
                Navigation.PushAsync(new WebPage(viewModel.EngagementURL));
            }
        }

        /// <summary>
        /// Bouton permettant l'affichage de la position de la competition sur la carte
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void ButtonViewPosTownOnMap_Clicked(object sender, EventArgs e)
        {
            // PosOfTown is set only when a localisation was found. Otherwise the tap does nothing.
            if (PosOfTown != null)
            {
                //Ajout de l'animation du bouton
                ((Button)sender).BorderColor = Color.FromHex("#2196F3");
                ((Button)sender).BorderWidth = 4;
                ((Button)sender).CornerRadius = 32;

                //Ajout d'une localisation spéciale pour la ville
                MapPage.SetSpecialLocalisation(new Localisation(viewModel.CompetitionDetail.CompetitionEntity.code_insee, PosOfTown.Latitude, PosOfTown.Longitude, new SpecificTextureLocation(LastContributorRankTexture.Female_Bronze.ToString())));

                Navigation.PushAsync(new MapPage());
            }
        }


        /// <summary>
        /// Permet l'édition de la compétition
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void ButtonEditCompetition_Clicked(object sender, EventArgs e)
        {
            // While SomeRaceResultQuery is active, editing is refused and the user is asked to
            // retry later.
            if (!SomeRaceResultQuery.IsActive)
            {
                Navigation.PushAsync(new EditCompetition(idCompetition: viewModel.CompetitionDetail.CompetitionEntity.id));
            }
            else
            {
                            adaptWindowSizeAndPosition();

                            LocalPresenceToast.HideMessageQuery();

                DisplayActionSheet(RalreRel.AppResources.Error, RalreRel.AppResources.PleaseretryLater, RalreRel.AppResources.OK);
            }
        }


        /// <summary>
        /// Bouton d'ajout d'un avertissement sur la compétition
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void ButtonReport_Clicked(object sender, EventArgs e)
        {
            if (!SomeRaceResultQuery.IsActive)
            {
                // Only one report per competition is allowed. A second tap on an already reported
                // competition silently does nothing.
                if (!TrialCommentDirectoryServices.CommentReportAlreadyMadeOnTrialId(viewModel.CompetitionDetail.CompetitionEntity.id))
                {
                    Navigation.PushAsync(new SendReportOnCompetition(viewModel.CompetitionDetail.CompetitionEntity.id));
                }
            }
            else
            {
                adaptWindowSizeAndPosition();

                DisplayActionSheet(RalreRel.AppResources.Error, RalreRel.AppResources.PleaseretryLater, RalreRel.AppResources.OK);
            }
        }

        /// <summary>
        /// Lorsqu'on entre du texte dans le champ du commentaire
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnEntryCommentTextChanged(object sender, TextChangedEventArgs e)
        {
            // The text is copied by hand because EntryComment has no binding on Text.
            viewModel.CommentText = EntryComment.Text;
        }


        /// <summary>
        /// Envoi d'un commentaire
        /// </summary>
        void SendCommentButton_Clicked(object sender, EventArgs e)
        {
            viewModel.SendComment();

            // Clearing the entry raises TextChanged, which also resets CommentText in the view
            // model.
            EntryComment.Text = String.Empty;
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            // Runs on every size change, including rotation, before the base layout pass.
            adaptWindowSizeAndPosition();

            base.OnSizeAllocated(width, height); //must be called
        }

        /// <summary>
        /// Construction de l'interface de la page
        /// </summary>
        private void InitializeComponent()
        {
            var emptyListConverter = new DataListEmptyConverter();
            var negateConverter = new NegateBooleanConverter();
            Resources = new ResourceDictionary();
            Resources.Add("EmptyListConverter", emptyListConverter);
            Resources.Add("NegateConverter", negateConverter);

            Title = Translate("DetailCompet");

            //Liste des epreuves de la competition
            var listView = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                HasUnevenRows = true,
                VerticalOptions = LayoutOptions.FillAndExpand,
                IsPullToRefreshEnabled = false,
                BackgroundColor = GetResource<Color>("BackgroundScreen")
            };
            listView.SetBinding(ListView.ItemsSourceProperty, "TrialViewModels");
            listView.SetBinding(ListView.IsRefreshingProperty, "IsWaitingForCompetition", BindingMode.OneWay);
            listView.ItemSelected += OnTrialSelected;

            //En-tete : nom, sites et participants
            var header = new StackLayout { Orientation = StackOrientation.Vertical };
            header.Children.Add(CreateHeaderLabel("competition_name", NamedSize.Medium, "TitleTextColor"));

            LabelOfficialSite = CreateHeaderLabel("url_official", NamedSize.Small, "URLTextColor");
            var officialTap = new TapGestureRecognizer();
            officialTap.Tapped += OnOfficialURLTapGestureEvent;
            LabelOfficialSite.GestureRecognizers.Add(officialTap);
            header.Children.Add(LabelOfficialSite);

            LabelEngagementSite = CreateHeaderLabel("url_engagement", NamedSize.Small, "URLTextColor");
            var engagementTap = new TapGestureRecognizer();
            engagementTap.Tapped += OnEngagementURLTapGestureEvent;
            LabelEngagementSite.GestureRecognizers.Add(engagementTap);
            header.Children.Add(LabelEngagementSite);

            header.Children.Add(CreateHeaderLabel("NbParticipantsFormated", NamedSize.Small, "StandardTextColor"));
            listView.Header = header;

            listView.ItemTemplate = new DataTemplate(LoadTrialTemplate);

            //Pied de page : contributeur, boutons et commentaires
            var footer = new StackLayout { Orientation = StackOrientation.Vertical };

            var contributorLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            var lastContributorLabel = new Label
            {
                LineBreakMode = LineBreakMode.WordWrap,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                VerticalOptions = LayoutOptions.Center,
                TextColor = GetResource<Color>("StandardTextColor")
            };
            lastContributorLabel.SetBinding(Label.TextProperty, "LastContributor");
            lastContributorLabel.SetDynamicResource(VisualElement.StyleProperty, "ListItemTextStyle");
            lastContributorLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("NeedSomeCompetitionInfo", converter: negateConverter));
            contributorLayout.Children.Add(lastContributorLabel);

            var rankImage = new Image { VerticalOptions = LayoutOptions.Center };
            rankImage.SetBinding(Image.SourceProperty, "LastContributorRankTexture");
            rankImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("NeedSomeCompetitionInfo", converter: negateConverter));
            contributorLayout.Children.Add(rankImage);
            footer.Children.Add(contributorLayout);

            var buttonGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End
            };
            buttonGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            buttonGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            buttonGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            buttonGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            ButtonViewPosTownOnMap = new Button
            {
                Image = "PosMark.png",
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            ButtonViewPosTownOnMap.Clicked += ButtonViewPosTownOnMap_Clicked;
            ButtonViewPosTownOnMap.SetBinding(VisualElement.IsVisibleProperty, new Binding("NeedSomeCompetitionInfo", converter: negateConverter));
            buttonGrid.Children.Add(ButtonViewPosTownOnMap, 0, 0);

            ButtonEditCompetition = new Button
            {
                Image = "ModifyPen.png",
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            ButtonEditCompetition.Clicked += ButtonEditCompetition_Clicked;
            ButtonEditCompetition.SetBinding(VisualElement.IsVisibleProperty, "CanEditCompetitionInfo");
            buttonGrid.Children.Add(ButtonEditCompetition, 1, 0);

            ButtonReport = new Button
            {
                Image = "Warning.png",
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            ButtonReport.Clicked += ButtonReport_Clicked;
            ButtonReport.SetBinding(VisualElement.IsVisibleProperty, new Binding("NeedSomeCompetitionInfo", converter: negateConverter));
            buttonGrid.Children.Add(ButtonReport, 2, 0);
            footer.Children.Add(buttonGrid);

            var lastCommentsLabel = new Label
            {
                Text = Translate("LastComments"),
                Margin = new Thickness(0, 15, 0, 0),
                LineBreakMode = LineBreakMode.WordWrap,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = GetResource<Color>("TitleTextColor")
            };
            lastCommentsLabel.SetDynamicResource(VisualElement.StyleProperty, "ListItemTextStyle");
            footer.Children.Add(lastCommentsLabel);

            var noCommentLabel = new Label
            {
                Text = Translate("NoComment"),
                LineBreakMode = LineBreakMode.WordWrap,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = GetResource<Color>("StandardTextColor")
            };
            noCommentLabel.SetDynamicResource(VisualElement.StyleProperty, "ListItemTextStyle");
            noCommentLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("Comments", converter: emptyListConverter));
            footer.Children.Add(noCommentLabel);

            var commentList = new StackLayoutWithBindableItems
            {
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            commentList.SetBinding(StackLayoutWithBindableItems.ItemsSourceProperty, "Comments");
            commentList.ItemTemplate = new DataTemplate(LoadCommentTemplate);
            footer.Children.Add(commentList);

            //Saisie d'un nouveau commentaire
            var commentFrame = new Frame
            {
                HasShadow = true,
                CornerRadius = 5,
                OutlineColor = GetResource<Color>("BorderFrame"),
                Margin = new Thickness(0, 5, 0, 5),
                Padding = new Thickness(0),
                BackgroundColor = GetResource<Color>("BackgroundFrame"),
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            commentFrame.SetBinding(VisualElement.IsVisibleProperty, "CanShowCommentInfo");

            var commentEntryLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            EntryComment = new Entry
            {
                Keyboard = Keyboard.Chat,
                TextColor = GetResource<Color>("StandardTextColor"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Entry)),
                Placeholder = Translate("EnterComment"),
                PlaceholderColor = GetResource<Color>("StandardTextColor")
            };
            EntryComment.TextChanged += OnEntryCommentTextChanged;
            EntryComment.SetBinding(VisualElement.IsVisibleProperty, "CanShowCommentInfo");
            commentEntryLayout.Children.Add(EntryComment);

            SendCommentButton = new Button
            {
                Image = "ArrowSend.png",
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.Center
            };
            SendCommentButton.Clicked += SendCommentButton_Clicked;
            SendCommentButton.SetBinding(VisualElement.IsVisibleProperty, "CanShowCommentInfo");
            commentEntryLayout.Children.Add(SendCommentButton);

            commentFrame.Content = commentEntryLayout;
            footer.Children.Add(commentFrame);

            listView.Footer = footer;
            Content = listView;
        }

        /// <summary>
        /// Creation d'un label centre de l'en-tete
        /// </summary>
        Label CreateHeaderLabel(string path, NamedSize size, string colorKey)
        {
            var label = new Label
            {
                LineBreakMode = LineBreakMode.WordWrap,
                FontSize = Device.GetNamedSize(size, typeof(Label)),
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = GetResource<Color>(colorKey)
            };
            label.SetBinding(Label.TextProperty, path);
            label.SetDynamicResource(VisualElement.StyleProperty, "ListItemTextStyle");
            return label;
        }

        static string Translate(string key)
        {
            // Resolves the localized string outside XAML, so no service provider is available and
            // null is passed.
            return (string)((IMarkupExtension)new TranslateExtension { Text = key }).ProvideValue(null);
        }

        static T GetResource<T>(string key)
        {
            // Throws KeyNotFoundException if the key is missing from the application resources,
            // and InvalidCastException if the stored type differs from T.
            return (T)Application.Current.Resources[key];
        }
    }
}
