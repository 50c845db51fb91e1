/*
 * Sets up the application's shared look at startup and decides how the back action is handled. The
 * constructor loads the XAML resources and reads base colors and a corner radius from them. It
 * builds keyed and implicit styles from those values and registers everything in the application
 * resources so pages can use them. The first screen is the login page inside a navigation page.
 * DoBack ignores back presses that come too close together, using a stored timestamp, and then
 * decides from the page on top of the navigation stack whether leaving is allowed, asking the user
 * first on the box data page.
 */
using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using SelveVik.Models.References.Enums;
using SelveVik.Resources.Resx;
using SelveVik.Views;
using SelveVik.Views.Documents.Sale.Boxes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SelveVik
{
    public partial class App : Xamarin.Forms.Application
    {
        /// <summary>
        /// Time in milliseconds of the last back press that DoBack accepted. Because it starts at
        /// zero, the first press always passes the one-second check.
        /// </summary>
        private long lastPressBackButton = 0;
        public App()
        {
            // Must run before the resource lookups below, because it loads the XAML resources that
            // hold the color and radius keys they read.
            InitializeComponent();

            // Wrapping the login page in a NavigationPage lets DoBack cast MainPage and inspect
            // its CurrentPage.
            MainPage = new NavigationPage(new LoginPage());

            // Each lookup indexes the resource dictionary directly, so a key missing from the XAML
            // resources throws here rather than falling back to a default color.
            Color textColor = (Color)Xamarin.Forms.Application.Current.Resources["TextColorPrimary"];
            Color textColorDark = (Color)Xamarin.Forms.Application.Current.Resources["TextColorPrimaryDark"];
            Color textColorError = (Color)Xamarin.Forms.Application.Current.Resources["TextColorErrorMessage"];

            Color backgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["BackgroundColorPrimary"];
            Color backgroundColorDark = (Color)Xamarin.Forms.Application.Current.Resources["BackgroundColorPrimaryDark"];

            Color backgroundColorActiveBlue = (Color)Xamarin.Forms.Application.Current.Resources["ColorAccentLightBlue"];
            Color backgroundColorActiveRed = (Color)Xamarin.Forms.Application.Current.Resources["ColorAccentRed"];

            // The radius is kept in its string form and registered further down under a different
            // key.
            string borderRadius = Xamarin.Forms.Application.Current.Resources["MediumBorderRadius"].ToString();

            // This style is added later without a key, so it becomes an implicit style.
            // ApplyToDerivedTypes makes it reach every page derived from ContentPage, giving all
            // of them the dark background.
            Xamarin.Forms.Style pageStyle = new Xamarin.Forms.Style(typeof(ContentPage))
            {
                ApplyToDerivedTypes = true,
                Setters =
                {
                    new Setter {Property = VisualElement.BackgroundColorProperty, Value = backgroundColorDark},
                }
            };

            // Implicit style that gives every navigation bar the primary background and the dark
            // text color.
            Xamarin.Forms.Style navigationPageStyle = new Xamarin.Forms.Style(typeof(NavigationPage))
            {
                ApplyToDerivedTypes = true,
                Setters =
                {
                    new Setter {Property = NavigationPage.BarBackgroundColorProperty, Value = backgroundColor},
                    new Setter { Property = NavigationPage.BarTextColorProperty, Value = textColorDark}
                }
            };

            Xamarin.Forms.Style tabbedPageStyle = new Style(typeof(TabbedPage))
            {
                ApplyToDerivedTypes = true,
                Setters =
                {
                    new Setter { Property = TabbedPage.BarBackgroundColorProperty, Value = backgroundColor},
                }
            };

            // Keyed styles like this one apply only to views that reference them by key.
            Style mainContentStackLayout = new Style(typeof(StackLayout))
            {
                Setters =
                {
                    new Setter {Property = StackLayout.HorizontalOptionsProperty, Value= LayoutOptions.FillAndExpand},
                    new Setter {Property = StackLayout.VerticalOptionsProperty, Value= LayoutOptions.FillAndExpand},
                    new Setter {Property = StackLayout.MarginProperty, Value= new Thickness {Top=5, Left = 5, Right = 5, Bottom = 5 } }
                }
            };


            Style frameListViewStyle = new Style(typeof(Frame))
            {
                Setters =
                {
                    new Setter {Property = Frame.HorizontalOptionsProperty, Value= LayoutOptions.FillAndExpand},
                    new Setter {Property = Frame.VerticalOptionsProperty, Value= LayoutOptions.Start},
                    new Setter {Property = Frame.BackgroundColorProperty, Value = backgroundColor},
                    new Setter {Property = Frame.BorderColorProperty, Value = backgroundColor},
                    new Setter {Property = Frame.CornerRadiusProperty, Value = 10},
                    new Setter {Property = Frame.HasShadowProperty, Value = true},
                    new Setter {Property = Frame.IsClippedToBoundsProperty, Value = true},
                    new Setter {Property = Frame.PaddingProperty, Value = 0},
                    new Setter {Property = Frame.MarginProperty, Value= new Thickness {Top=2, Left = 2, Right = 2, Bottom = 2 } }
                }
            };

            Style btnMenuPrimary = new Style(typeof(Button))
            {
                Setters =
                {
                    new Setter {Property = Button.HorizontalOptionsProperty, Value= LayoutOptions.Center},
                    new Setter {Property = Button.VerticalOptionsProperty, Value= LayoutOptions.CenterAndExpand},
                    new Setter {Property = Button.BackgroundColorProperty, Value = backgroundColorDark},
                    new Setter {Property = Button.TextColorProperty, Value = textColor},
                    new Setter {Property = Button.WidthRequestProperty, Value=120},
                    new Setter {Property = Button.CornerRadiusProperty, Value=10},
                    new Setter {Property = Button.FontSizeProperty, Value=13},
                    new Setter {Property = Button.PaddingProperty, Value=new Thickness {Top=0, Left=5, Right=5, Bottom=0} }
            }
            };

            // BasedOn inherits every setter of btnMenuPrimary, so both styles share alignment,
            // width, corners, font size and padding. This one only overrides background and text
            // color and adds bold.
            Style btnMenuPrimaryActive = new Style(typeof(Button))
            {
                BasedOn = btnMenuPrimary,
                Setters=
                {
                    new Setter {Property = Button.BackgroundColorProperty, Value=backgroundColor},
                    new Setter {Property = Button.TextColorProperty, Value=textColorDark},
                    new Setter {Property = Button.FontAttributesProperty, Value=FontAttributes.Bold },
                }

            };

            Style btnCenter = new Style(typeof(Button))
            {
                Setters=
                {
                    new Setter {Property = Button.FontSizeProperty, Value=14},
                    new Setter {Property = Button.CornerRadiusProperty, Value = 10},
                    new Setter {Property = Button.HeightRequestProperty, Value=40},
                    new Setter {Property = Button.FontAttributesProperty, Value=FontAttributes.Bold},
                    new Setter {Property = Button.BackgroundColorProperty, Value=backgroundColorActiveBlue},
                    new Setter {Property = Button.TextColorProperty, Value=Color.White },
                    new Setter {Property = Button.VerticalOptionsProperty, Value=LayoutOptions.CenterAndExpand }
                }
            };

            Style separator = new Style(typeof(BoxView))
            {
                Setters=
                {
                    new Setter {Property = BoxView.HeightRequestProperty, Value=1.5},
                    new Setter {Property = BoxView.HorizontalOptionsProperty, Value= LayoutOptions.FillAndExpand},
                    new Setter {Property = BoxView.ColorProperty, Value=Color.Black},
                    new Setter {Property = BoxView.MarginProperty, Value=new Thickness {Top=0, Left=5, Right=5, Bottom=0} },
                    new Setter {Property = BoxView.OpacityProperty, Value=0.8}
                }
            };

            Style labelNotFound = new Style(typeof(Label))
            {
                Setters=
                {
                    new Setter {Property = Label.FontSizeProperty, Value=18},
                    new Setter {Property = Label.TextColorProperty, Value=Color.Black},
                    new Setter {Property = Label.VerticalOptionsProperty, Value=LayoutOptions.CenterAndExpand},
                    new Setter {Property = Label.HorizontalOptionsProperty, Value=LayoutOptions.CenterAndExpand}

                }
            };


            if (Xamarin.Forms.Application.Current.Resources == null)
            {
                Xamarin.Forms.Application.Current.Resources = new ResourceDictionary();
            }

            // These keys start in lowercase, while the keys read above start in uppercase.
            // Resource keys compare case-sensitively, so both sets coexist. Adding a key that
            // already exists would throw rather than replace it.
            base.Resources.Add("btnMenuPrimary", btnMenuPrimary);
            base.Resources.Add("btnMenuPrimaryActive", btnMenuPrimaryActive);
            base.Resources.Add("btnCenter", btnCenter);
            base.Resources.Add("mainContentStackLayout", mainContentStackLayout);
            base.Resources.Add("frameListViewStyle", frameListViewStyle);
            base.Resources.Add("separator", separator);

            //Colors
            base.Resources.Add("textColorPrimary", textColor);
            base.Resources.Add("textColorPrimaryDark", textColorDark);
            base.Resources.Add("textColorErrorMessage", textColorError);

            base.Resources.Add("backgroundColorPrimary", backgroundColor);
            base.Resources.Add("backgroundColorPrimaryDark", backgroundColorDark);

            base.Resources.Add("colorAccentLightBlue", backgroundColorActiveBlue);
            base.Resources.Add("colorAccentRed", backgroundColorActiveRed);

            //Border radius
            base.Resources.Add("mediumCornerRadius", borderRadius);

            base.Resources.Add("labelNotFound", labelNotFound);

            // Styles added without a key are stored as implicit styles for their target type.
            base.Resources.Add(pageStyle);
            base.Resources.Add(navigationPageStyle);
            base.Resources.Add(tabbedPageStyle);
        }

        protected override void OnStart()
        {
        }

        protected override void OnSleep()
        {
        }

        protected override void OnResume()
        {
        }

        /// <summary>
        /// Returns false for a press within one second of the last accepted one, on the main menu,
        /// or when the user declines the warning on the box data page. Otherwise it returns true.
        /// </summary>
        public async Task<bool> DoBack()
        {
            // Dividing ticks by TicksPerMillisecond (10,000) turns them into milliseconds, the
            // same unit as the stored timestamp.
            long currentTimeMillis = DateTime.UtcNow.Ticks / TimeSpan.TicksPerMillisecond;

            // Example: a press accepted at 5,000 ms followed by one at 5,600 gives 600, so it
            // returns false and the timestamp stays at 5,000. A press at 6,200 gives 1,200, so it
            // is accepted and stored. Rejected presses never move the timestamp.
            if (currentTimeMillis - lastPressBackButton > 1000)
            {
                lastPressBackButton = currentTimeMillis;
            }
            else
            {
                return false;
            }


            // The as cast yields null if MainPage is not a NavigationPage, and then the method
            // skips to returning true.
            NavigationPage currentMainPage = Xamarin.Forms.Application.Current.MainPage as NavigationPage;

            if (currentMainPage != null)
            {
                if (currentMainPage.CurrentPage is SetBoxesDataPage)
                {

                    // Waits for the user's choice in a warning dialog that uses the localized
                    // title and button texts. The result is true only when the OK button is
                    // chosen.
                    bool isConfirmed = await UserDialogs.Instance.ConfirmAsync(new ConfirmConfig
                    {
                        Title = SharedResources.Warning,
                        Message = "Данните ще бъдат загубени ако излезете от страницата!",
                        OkText = SharedResources.Contunue,
                        CancelText = SharedResources.Rejection
                    });

                    // The dialog result is passed straight through as the method's result.
                    if (isConfirmed)
                    {
                        return true;
                    }

                    return false;
                }
                else if (currentMainPage.CurrentPage is MainMenuPage)
                {
                    // On the main menu the press is always refused.
                    return false;
                }
            }

            // Any other page, or a MainPage that is not a NavigationPage, lets the back action
            // through.
            return true;

        }


    }
}
