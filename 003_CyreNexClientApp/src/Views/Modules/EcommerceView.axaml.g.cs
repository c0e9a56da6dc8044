#pragma warning disable 1591

namespace CyreNex.Client.App.Views.Modules {
    using Avalonia;
    using Avalonia.Controls;
    using Avalonia.Data;
    using Avalonia.Input;
    using Avalonia.Layout;
    using Avalonia.Media;
    using Avalonia.Media.Immutable;
    
    
    /// <summary>
    /// Représente <c>EcommerceView</c>.<br/>
    /// Source&#160;: <c>Views/Modules/EcommerceView.axaml</c>
    /// </summary>
    /// <seealso cref="T:Avalonia.Controls.UserControl"/>
    public partial class EcommerceView : UserControl {

        /// <summary>
        /// Construit la ligne d'affichage d'une boutique.
        /// </summary>
        private Control BuildStoreRow() {
            Border rowBorder = new Border();
            rowBorder.BorderBrush = this.FindResource("BorderBrush") as IBrush;
            rowBorder.BorderThickness = new Thickness(0D, 0D, 0D, 1D);
            rowBorder.Bind(Visual.OpacityProperty, new Binding("RowOpacity"));

            Grid grid = new Grid();
            ColumnDefinitions cols = new ColumnDefinitions();
            cols.Capacity = 6;
            cols.Add(new ColumnDefinition(new GridLength(1.5D, GridUnitType.Star)));
            cols.Add(new ColumnDefinition(new GridLength(1.2D, GridUnitType.Star)));
            cols.Add(new ColumnDefinition(new GridLength(1.2D, GridUnitType.Star)));
            cols.Add(new ColumnDefinition(new GridLength(140D, GridUnitType.Pixel)));
            cols.Add(new ColumnDefinition(new GridLength(190D, GridUnitType.Pixel)));
            cols.Add(new ColumnDefinition(new GridLength(1D, GridUnitType.Star)));
            grid.ColumnDefinitions = cols;
            RowDefinitions rows = new RowDefinitions();
            rows.Capacity = 2;
            rows.Add(new RowDefinition(new GridLength(0D, GridUnitType.Auto)));
            rows.Add(new RowDefinition(new GridLength(0D, GridUnitType.Auto)));
            grid.RowDefinitions = rows;
            grid.MinHeight = 62D;
            grid.Margin = new Thickness(0D, 8D, 0D, 8D);
            rowBorder.Child = grid;

            // Colonne 0 : nom et informations de la boutique
            StackPanel namePanel = new StackPanel();
            Grid.SetColumn(namePanel, 0);
            namePanel.Margin = new Thickness(14D, 0D, 8D, 0D);
            namePanel.VerticalAlignment = VerticalAlignment.Center;
            namePanel.Spacing = 1D;
            grid.Children.Add(namePanel);

            TextBlock storeNameText = new TextBlock();
            storeNameText.Bind(TextBlock.TextProperty, new Binding("Host"));
            storeNameText.FontWeight = FontWeight.SemiBold;
            storeNameText.TextWrapping = TextWrapping.Wrap;
            storeNameText.MaxLines = 2;
            storeNameText.Bind(ToolTip.TipProperty, new Binding("Host"));
            namePanel.Children.Add(storeNameText);

            TextBlock metaText = new TextBlock();
            metaText.Bind(TextBlock.TextProperty, new Binding("Url"));
            metaText.FontSize = 11D;
            metaText.Foreground = this.FindResource("TextSecondaryBrush") as IBrush;
            metaText.TextTrimming = TextTrimming.CharacterEllipsis;
            namePanel.Children.Add(metaText);

            // Colonne 1 : e-mail et serveur d'envoi
            StackPanel emailPanel = new StackPanel();
            Grid.SetColumn(emailPanel, 1);
            emailPanel.VerticalAlignment = VerticalAlignment.Center;
            emailPanel.Margin = new Thickness(0D, 0D, 8D, 0D);
            emailPanel.Spacing = 1D;
            grid.Children.Add(emailPanel);

            TextBlock emailText = new TextBlock();
            emailText.Bind(TextBlock.TextProperty, new Binding("Account"));
            emailText.TextWrapping = TextWrapping.Wrap;
            emailText.MaxLines = 2;
            emailText.Bind(ToolTip.TipProperty, new Binding("Account"));
            emailPanel.Children.Add(emailText);

            TextBlock smtpText = new TextBlock();
            smtpText.Bind(TextBlock.TextProperty, new Binding("CredentialKind"));
            smtpText.FontSize = 11D;
            smtpText.Bind(TextBlock.ForegroundProperty, new Binding("SmtpBrush"));
            smtpText.TextWrapping = TextWrapping.Wrap;
            emailPanel.Children.Add(smtpText);

            // Colonne 2 : lien public
            TextBlock publicLinkText = new TextBlock();
            Grid.SetColumn(publicLinkText, 2);
            publicLinkText.Bind(TextBlock.TextProperty, new Binding("Location"));
            publicLinkText.VerticalAlignment = VerticalAlignment.Center;
            publicLinkText.FontSize = 12D;
            publicLinkText.TextWrapping = TextWrapping.Wrap;
            publicLinkText.Margin = new Thickness(0D, 0D, 8D, 0D);
            grid.Children.Add(publicLinkText);

            // Colonne 3 : dernière actualisation
            TextBlock refreshedText = new TextBlock();
            Grid.SetColumn(refreshedText, 3);
            refreshedText.Bind(TextBlock.TextProperty, new Binding("LastSync"));
            refreshedText.VerticalAlignment = VerticalAlignment.Center;
            refreshedText.FontSize = 12D;
            grid.Children.Add(refreshedText);

            // Colonne 4 : état de l'accès
            StackPanel accessPanel = new StackPanel();
            Grid.SetColumn(accessPanel, 4);
            accessPanel.VerticalAlignment = VerticalAlignment.Center;
            accessPanel.Spacing = 2D;
            grid.Children.Add(accessPanel);

            Border accessPill = new Border();
            accessPill.CornerRadius = new CornerRadius(10D, 10D, 10D, 10D);
            accessPill.Padding = new Thickness(8D, 2D, 8D, 2D);
            accessPill.HorizontalAlignment = HorizontalAlignment.Left;
            accessPill.Bind(Border.BackgroundProperty, new Binding("AccessPillBrush"));
            accessPanel.Children.Add(accessPill);

            TextBlock accessPillText = new TextBlock();
            accessPillText.Bind(TextBlock.TextProperty, new Binding("StatusLabel"));
            accessPillText.FontSize = 11D;
            accessPillText.FontWeight = FontWeight.SemiBold;
            accessPillText.Bind(TextBlock.ForegroundProperty, new Binding("AccessPillForegroundBrush"));
            accessPill.Child = accessPillText;

            TextBlock accessLineText = new TextBlock();
            accessLineText.Bind(TextBlock.TextProperty, new Binding("AccessLine"));
            accessLineText.FontSize = 10D;
            accessLineText.Foreground = new ImmutableSolidColorBrush(Color.FromUInt32(4290787627U));
            accessLineText.TextWrapping = TextWrapping.Wrap;
            accessLineText.MaxHeight = 42D;
            accessLineText.Margin = new Thickness(0D, 0D, 8D, 0D);
            accessLineText.Bind(Visual.IsVisibleProperty, new Binding("HasAccessNote"));
            accessLineText.Bind(ToolTip.TipProperty, new Binding("AccessLine"));
            accessPanel.Children.Add(accessLineText);

            // Colonne 5 : ventes et mention bêta
            StackPanel salesPanel = new StackPanel();
            Grid.SetColumn(salesPanel, 5);
            salesPanel.VerticalAlignment = VerticalAlignment.Center;
            salesPanel.Spacing = 1D;
            grid.Children.Add(salesPanel);

            TextBlock salesText = new TextBlock();
            salesText.Bind(TextBlock.TextProperty, new Binding("OrdersThirtyDays"));
            salesPanel.Children.Add(salesText);

            TextBlock betaText = new TextBlock();
            betaText.Bind(TextBlock.TextProperty, new Binding("BetaLine"));
            betaText.FontSize = 11D;
            betaText.Foreground = new ImmutableSolidColorBrush(Color.FromUInt32(4288307200U));
            betaText.Bind(Visual.IsVisibleProperty, new Binding("HasBetaNote"));
            salesPanel.Children.Add(betaText);

            // Ligne 1 : actions
            StackPanel actionsPanel = new StackPanel();
            Grid.SetRow(actionsPanel, 1);
            Grid.SetColumnSpan(actionsPanel, 6);
            actionsPanel.Orientation = Orientation.Horizontal;
            actionsPanel.Spacing = 4D;
            actionsPanel.HorizontalAlignment = HorizontalAlignment.Stretch;
            actionsPanel.Margin = new Thickness(14D, 6D, 10D, 0D);
            grid.Children.Add(actionsPanel);

            Button testButton = new Button();
            testButton.Classes.Add("ghost");
            testButton.Content = "Tester";
            testButton.Click += OnTestStore;
            testButton.Bind(Control.TagProperty, new Binding());
            testButton.Padding = new Thickness(8D, 4D, 8D, 4D);
            testButton.FontSize = 11D;
            ToolTip.SetTip(testButton, "Vérifie auprès de la plateforme que le jeton fonctionne");
            actionsPanel.Children.Add(testButton);

            Button syncButton = new Button();
            syncButton.Classes.Add("primary");
            syncButton.Content = "↻ Synchroniser";
            syncButton.Click += OnSyncStore;
            syncButton.Bind(Control.TagProperty, new Binding("Id"));
            syncButton.Padding = new Thickness(8D, 4D, 8D, 4D);
            syncButton.FontSize = 11D;
            syncButton.Bind(InputElement.IsEnabledProperty, new Binding("CanEdit"));
            ToolTip.SetTip(syncButton, "Lit maintenant les nouvelles commandes de la boutique");
            actionsPanel.Children.Add(syncButton);

            Button editButton = new Button();
            editButton.Classes.Add("ghost");
            editButton.Content = "✎ Modifier";
            editButton.Click += OnEditStore;
            editButton.Bind(Control.TagProperty, new Binding());
            editButton.Padding = new Thickness(8D, 4D, 8D, 4D);
            editButton.FontSize = 11D;
            actionsPanel.Children.Add(editButton);

            Button deleteButton = new Button();
            deleteButton.Classes.Add("ghost");
            deleteButton.Content = "🗑";
            deleteButton.Click += OnDeleteStore;
            deleteButton.Bind(Control.TagProperty, new Binding());
            deleteButton.Padding = new Thickness(8D, 4D, 8D, 4D);
            ToolTip.SetTip(deleteButton, "Supprimer la boutique (les clients et factures déjà créés sont conservés)");
            actionsPanel.Children.Add(deleteButton);

            return rowBorder;
        }
    }
}

#pragma warning restore 1591
