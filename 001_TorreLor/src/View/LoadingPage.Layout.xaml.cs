/*
 * Builds the loading screen in code, unless a resource loader or XAML file provider supplies the
 * page, in which case it loads from XAML at runtime. The screen is an Orange grid with a white
 * icon, a "Getting things ready" label and a white spinner bound to IsBusy on a new
 * LoadingViewModel.
 */
using System.Reflection;
using Xamarin.Forms;

namespace TorreLor.View
{
    [global::Xamarin.Forms.Xaml.XamlFilePathAttribute("View\\LoadingPage.xaml")]
    public partial class LoadingPage : ContentPage
    {
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private void InitializeComponent()
        {
            if (global::Xamarin.Forms.Internals.ResourceLoader.IsEnabled)
            {
                var assemblyName = typeof(TorreLor.View.LoadingPage).GetTypeInfo().Assembly.GetName();
                var query = new global::Xamarin.Forms.Internals.ResourceLoader.ResourceLoadingQuery
                {
                    AssemblyName = assemblyName, ResourcePath = "View/LoadingPage.xaml", Instance = this
                };
                if (global::Xamarin.Forms.Internals.ResourceLoader.CanProvideContentFor(query))
                {
                    __InitComponentRuntime();
                    return;
                }
            }

            if (global::Xamarin.Forms.Xaml.Internals.XamlLoader.XamlFileProvider != null && global::Xamarin.Forms.Xaml.Internals.XamlLoader.XamlFileProvider(this.GetType()) != null)
            {
                __InitComponentRuntime();
                return;
            }
            TorreLor.ViewModel.LoadingViewModel __Viewmodel_1;
            global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(__Viewmodel_1 = new global::TorreLor.ViewModel.LoadingViewModel(), new global::System.Uri("View\\LoadingPage.xaml;assembly=TorreLor", global::System.UriKind.RelativeOrAbsolute), 11, 10);
            Xamarin.Forms.Xaml.StaticResourceExtension __Forms_StaticResourceExtension_2;
            global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(__Forms_StaticResourceExtension_2 = new global::Xamarin.Forms.Xaml.StaticResourceExtension(), new global::System.Uri("View\\LoadingPage.xaml;assembly=TorreLor", global::System.UriKind.RelativeOrAbsolute), 14, 15);
            Xamarin.Forms.Xaml.StaticResourceExtension __Forms_StaticResourceExtension_3;
            global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(__Forms_StaticResourceExtension_3 = new global::Xamarin.Forms.Xaml.StaticResourceExtension(), new global::System.Uri("View\\LoadingPage.xaml;assembly=TorreLor", global::System.UriKind.RelativeOrAbsolute), 19, 17);
            Xamarin.Forms.Image __Forms_Image_4;
            global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(__Forms_Image_4 = new global::Xamarin.Forms.Image(), new global::System.Uri("View\\LoadingPage.xaml;assembly=TorreLor", global::System.UriKind.RelativeOrAbsolute), 15, 14);
            Xamarin.Forms.Label __Forms_Label_5;
            global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(__Forms_Label_5 = new global::Xamarin.Forms.Label(), new global::System.Uri("View\\LoadingPage.xaml;assembly=TorreLor", global::System.UriKind.RelativeOrAbsolute), 21, 14);
            Xamarin.Forms.Xaml.BindingExtension __Forms_Xaml_BindingExtension_6;
            global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(__Forms_Xaml_BindingExtension_6 = new global::Xamarin.Forms.Xaml.BindingExtension(), new global::System.Uri("View\\LoadingPage.xaml;assembly=TorreLor", global::System.UriKind.RelativeOrAbsolute), 30, 17);
            Xamarin.Forms.ActivityIndicator __Forms_ActivityIndicator_7;
            global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(__Forms_ActivityIndicator_7 = new global::Xamarin.Forms.ActivityIndicator(), new global::System.Uri("View\\LoadingPage.xaml;assembly=TorreLor", global::System.UriKind.RelativeOrAbsolute), 27, 14);
            Xamarin.Forms.Grid resourceLoader;
            global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(resourceLoader = new global::Xamarin.Forms.Grid(), new global::System.Uri("View\\LoadingPage.xaml;assembly=TorreLor", global::System.UriKind.RelativeOrAbsolute), 14, 10);
            global::Xamarin.Forms.ContentPage __TargetNameScope;
            global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(__TargetNameScope = this, new global::System.Uri("View\\LoadingPage.xaml;assembly=TorreLor", global::System.UriKind.RelativeOrAbsolute), 2, 2);
            global::Xamarin.Forms.Internals.INameScope __namescope = global::Xamarin.Forms.Internals.NameScope.GetNameScope(__TargetNameScope);
            if (__namescope == null)
            {
                __namescope = new global::Xamarin.Forms.Internals.NameScope();
            }

            var context = __namescope;
            global::Xamarin.Forms.Internals.NameScope.SetNameScope(__TargetNameScope, context);
            this.SetValue(global::Xamarin.Forms.NavigationPage.HasNavigationBarProperty, false);
            this.SetValue(global::Xamarin.Forms.Shell.FlyoutBehaviorProperty, global::Xamarin.Forms.FlyoutBehavior.Disabled);
            this.SetValue(global::Xamarin.Forms.Shell.NavBarIsVisibleProperty, (object)false);
            this.SetValue(global::Xamarin.Forms.BindableObject.BindingContextProperty, __Viewmodel_1);
            __Forms_StaticResourceExtension_2.Key = "Orange";
            global::Xamarin.Forms.Xaml.StaticResourceExtension __Forms_StaticResourceExtension_2_2 = __Forms_StaticResourceExtension_2;
            var __ctx2 = new global::Xamarin.Forms.Xaml.Internals.XamlServiceProvider();
            var __ctx2_provideValueTarget = new global::Xamarin.Forms.Xaml.Internals.SimpleValueTargetProvider(new object[]
            {
                resourceLoader,
                __TargetNameScope
            }, global::Xamarin.Forms.VisualElement.BackgroundColorProperty, context);
            __ctx2.Add(typeof(global::Xamarin.Forms.Xaml.IProvideValueTarget), __ctx2_provideValueTarget);
            __ctx2.Add(typeof(global::Xamarin.Forms.Xaml.IReferenceProvider), __ctx2_provideValueTarget);
            __ctx2.Add(typeof (global::Xamarin.Forms.Xaml.IXamlTypeResolver), new global::Xamarin.Forms.Xaml.Internals.XamlTypeResolver(CreateNamespaceResolver(), typeof (TorreLor.View.LoadingPage).GetTypeInfo().Assembly));
            __ctx2.Add(typeof(global::Xamarin.Forms.Xaml.IXmlLineInfoProvider), new global::Xamarin.Forms.Xaml.Internals.XmlLineInfoProvider(new global::Xamarin.Forms.Xaml.XmlLineInfo(14,15)));
            var __value = ((global::Xamarin.Forms.Xaml.IMarkupExtension)__Forms_StaticResourceExtension_2_2).ProvideValue(__ctx2);
            resourceLoader.BackgroundColor = (global::Xamarin.Forms.Color)__value;
            resourceLoader.SetValue(global::Xamarin.Forms.Grid.RowDefinitionsProperty, new global::Xamarin.Forms.RowDefinitionCollectionTypeConverter().ConvertFromInvariantString("*,Auto,Auto,Auto,*"));
            __Forms_Image_4.SetValue(global::Xamarin.Forms.Grid.RowProperty, 1);
            __Forms_Image_4.SetValue(global::Xamarin.Forms.Image.AspectProperty, global::Xamarin.Forms.Aspect.AspectFit);
            __Forms_Image_4.SetValue(global::Xamarin.Forms.View.HorizontalOptionsProperty, global::Xamarin.Forms.LayoutOptions.CenterAndExpand);
            __Forms_StaticResourceExtension_3.Key = "IconWhite";
            global::Xamarin.Forms.Xaml.StaticResourceExtension __Forms_StaticResourceExtension_3_2 = __Forms_StaticResourceExtension_3;
            var __ctx3 = new global::Xamarin.Forms.Xaml.Internals.XamlServiceProvider();
            var __ctx3_provideValueTarget = new global::Xamarin.Forms.Xaml.Internals.SimpleValueTargetProvider(new object[]
            {
                __Forms_Image_4,
                resourceLoader,
                __TargetNameScope
            }, global::Xamarin.Forms.Image.SourceProperty, context);
            __ctx3.Add(typeof(global::Xamarin.Forms.Xaml.IProvideValueTarget), __ctx3_provideValueTarget);
            __ctx3.Add(typeof(global::Xamarin.Forms.Xaml.IReferenceProvider), __ctx3_provideValueTarget);
            __ctx3.Add(typeof (global::Xamarin.Forms.Xaml.IXamlTypeResolver), new global::Xamarin.Forms.Xaml.Internals.XamlTypeResolver(CreateNamespaceResolver(), typeof (TorreLor.View.LoadingPage).GetTypeInfo().Assembly));
            __ctx3.Add(typeof(global::Xamarin.Forms.Xaml.IXmlLineInfoProvider), new global::Xamarin.Forms.Xaml.Internals.XmlLineInfoProvider(new global::Xamarin.Forms.Xaml.XmlLineInfo(19,17)));
            var __value_2 = ((global::Xamarin.Forms.Xaml.IMarkupExtension)__Forms_StaticResourceExtension_3_2).ProvideValue(__ctx3);
            __Forms_Image_4.Source = (global::Xamarin.Forms.ImageSource)__value_2;
            __Forms_Image_4.SetValue(global::Xamarin.Forms.VisualElement.WidthRequestProperty, 100d);
            resourceLoader.Children.Add(__Forms_Image_4);
            __Forms_Label_5.SetValue(global::Xamarin.Forms.Grid.RowProperty, 2);
            global::Xamarin.Forms.Label __Forms_Label_5_2 = __Forms_Label_5;
            var __ctx4 = new global::Xamarin.Forms.Xaml.Internals.XamlServiceProvider();
            var __ctx4_provideValueTarget = new global::Xamarin.Forms.Xaml.Internals.SimpleValueTargetProvider(new object[]
            {
                __Forms_Label_5,
                resourceLoader,
                __TargetNameScope
            }, global::Xamarin.Forms.Label.FontSizeProperty, context);
            __ctx4.Add(typeof(global::Xamarin.Forms.Xaml.IProvideValueTarget), __ctx4_provideValueTarget);
            __ctx4.Add(typeof(global::Xamarin.Forms.Xaml.IReferenceProvider), __ctx4_provideValueTarget);
            __ctx4.Add(typeof (global::Xamarin.Forms.Xaml.IXamlTypeResolver), new global::Xamarin.Forms.Xaml.Internals.XamlTypeResolver(CreateNamespaceResolver(), typeof (TorreLor.View.LoadingPage).GetTypeInfo().Assembly));
            __ctx4.Add(typeof(global::Xamarin.Forms.Xaml.IXmlLineInfoProvider), new global::Xamarin.Forms.Xaml.Internals.XmlLineInfoProvider(new global::Xamarin.Forms.Xaml.XmlLineInfo(23,17)));
            __Forms_Label_5_2.SetValue(global::Xamarin.Forms.Label.FontSizeProperty, ((global::Xamarin.Forms.IExtendedTypeConverter)new global::Xamarin.Forms.FontSizeConverter()).ConvertFromInvariantString("18", __ctx4));
            __Forms_Label_5.SetValue(global::Xamarin.Forms.View.HorizontalOptionsProperty, global::Xamarin.Forms.LayoutOptions.CenterAndExpand);
            __Forms_Label_5.SetValue(global::Xamarin.Forms.Label.TextProperty, "Getting things ready");
            __Forms_Label_5.SetValue(global::Xamarin.Forms.Label.TextColorProperty, global::Xamarin.Forms.Color.White);
            resourceLoader.Children.Add(__Forms_Label_5);
            __Forms_ActivityIndicator_7.SetValue(global::Xamarin.Forms.Grid.RowProperty, 3);
            __Forms_ActivityIndicator_7.SetValue(global::Xamarin.Forms.VisualElement.HeightRequestProperty, 20d);
            __Forms_Xaml_BindingExtension_6.Path = "IsBusy";
            global::Xamarin.Forms.Xaml.BindingExtension __Forms_Xaml_BindingExtension_6_2 = __Forms_Xaml_BindingExtension_6;
            var __value3 = ((global::Xamarin.Forms.Xaml.IMarkupExtension<global::Xamarin.Forms.BindingBase>)__Forms_Xaml_BindingExtension_6_2).ProvideValue(null);
            __Forms_ActivityIndicator_7.SetBinding(global::Xamarin.Forms.ActivityIndicator.IsRunningProperty, __value3);
            __Forms_ActivityIndicator_7.SetValue(global::Xamarin.Forms.ActivityIndicator.ColorProperty, global::Xamarin.Forms.Color.White);
            resourceLoader.Children.Add(__Forms_ActivityIndicator_7);
            this.SetValue(global::Xamarin.Forms.ContentPage.ContentProperty, resourceLoader);
        }

        /// <summary>
        /// Maps the XAML prefixes so that static resource lookups can resolve type names.
        /// </summary>
        private static global::Xamarin.Forms.Xaml.Internals.XmlNamespaceResolver CreateNamespaceResolver()
        {
            var resolver = new global::Xamarin.Forms.Xaml.Internals.XmlNamespaceResolver();
            resolver.Add("", "http://xamarin.com/schemas/2014/forms");
            resolver.Add("x", "http://schemas.microsoft.com/winfx/2009/xaml");
            resolver.Add("viewmodel", "clr-namespace:TorreLor.ViewModel");
            return resolver;
        }
        
        private void __InitComponentRuntime()
        {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(TorreLor.View.LoadingPage));
        }
    }
}
