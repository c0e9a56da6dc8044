/*
 * Builds the photo section of the body shop estimate view in code. The view is its own data
 * context, and it re-announces Photos and EmptyHint whenever the Photos collection changes.
 * BuildPhotoItemsPanel supplies a wrapping layout. BuildPhotoCard produces a card template whose
 * text binds to each photo item's FileName, zone and AiObservations. The card's delete button
 * carries its item in Tag, so OnDeletePhoto can tell which photo was clicked.
 */
using System;
using System.Net.Http;
using System.Text.Json;
using System.Text.Json.Serialization;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using CyreNex.Client.App.Converters;
using CyreNex.Client.App.Services;
using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.Client.App.Views.Modules;

public partial class BodyShopEstimateView : UserControl
{
    public BodyShopEstimateView()
    {
        InitializeComponent();
        // Bindings without an explicit source resolve against this view's own properties.
        DataContext = this;
        Photos.CollectionChanged += (_, _) =>
        {
            // Fires on every add, remove or reset, so bindings that read Photos or EmptyHint
            // re-evaluate even though the collection reference itself never changes.
            OnPropertyChanged(nameof(Photos));
            OnPropertyChanged(nameof(EmptyHint));
        };
    }

    private static Control BuildPhotoItemsPanel()
    {
        return new WrapPanel();
    }

    private Control BuildPhotoCard()
    {
        var title = new TextBlock
        {
            FontSize = 12,
            FontWeight = FontWeight.SemiBold,
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        title.Bind(TextBlock.TextProperty, new Binding("FileName"));

        var zone = new TextBlock
        {
            FontSize = 11,
            Foreground = this.FindResource("TextSecondaryBrush") as IBrush,
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        // A binding with no path hands the whole photo item to the converter, which builds the
        // zone text from it.
        zone.Bind(TextBlock.TextProperty, new Binding { Converter = PhotoZoneFrConverter.Instance });
        // The zone line is hidden while View still equals PhotoView's default value.
        zone.Bind(Visual.IsVisibleProperty, new Binding("View")
        {
            Converter = ObjectConverters.NotEqual,
            ConverterParameter = default(PhotoView)
        });

        var note = new TextBlock
        {
            FontSize = 11,
            FontStyle = FontStyle.Italic,
            Foreground = this.FindResource("TextSecondaryBrush") as IBrush,
            TextWrapping = TextWrapping.Wrap,
            MaxLines = 3,
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        note.Bind(TextBlock.TextProperty, new Binding("AiObservations"));
        // Hides the italic note when the observations are null or empty, so it takes up no space.
        note.Bind(Visual.IsVisibleProperty, new Binding("AiObservations") { Converter = StringConverters.IsNotNullOrEmpty });
        note.Bind(ToolTip.TipProperty, new Binding("AiObservations"));

        var deleteButton = new Button
        {
            Content = "🗑",
            Padding = new Thickness(6, 2, 6, 2)
        };
        deleteButton.Classes.Add("ghost");
        deleteButton.AddHandler(Button.ClickEvent,
            new EventHandler<RoutedEventArgs>(OnDeletePhoto),
            RoutingStrategies.Direct | RoutingStrategies.Bubble);
        // A pathless binding puts the card's own photo item into Tag for the click handler to
        // read.
        deleteButton.Bind(Control.TagProperty, new Binding());

        return new Border
        {
            Background = new ImmutableSolidColorBrush(0xFFF4F6F8),
            CornerRadius = new CornerRadius(6),
            Padding = new Thickness(10, 6, 10, 6),
            Margin = new Thickness(0, 0, 8, 8),
            BorderBrush = this.FindResource("BorderBrush") as IBrush,
            BorderThickness = new Thickness(1),
            Child = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 8,
                Children =
                {
                    new StackPanel
                    {
                        // Caps the text column so long file names and notes trim with an ellipsis
                        // instead of widening the card.
                        MaxWidth = 220,
                        Children = { title, zone, note }
                    },
                    deleteButton
                }
            }
        };
    }
}
