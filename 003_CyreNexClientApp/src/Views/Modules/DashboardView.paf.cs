/*
 * Builds two fixed-height row layouts for the dashboard as standalone Grid trees, each returned as
 * an object from a static method that takes an IServiceProvider. Both methods follow one pattern:
 * create a context, make a Grid the intermediate root, then for each child TextBlock add it to the
 * grid, push it as the current parent, resolve its bindings or resources against that context, set
 * layout properties, and pop it again. The first layout uses compiled property paths with string
 * formats and a null placeholder. The second uses bindings resolved by property name, including
 * one for the foreground brush.
 */
using System;
using System.ComponentModel;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using CompiledAvaloniaXaml;

namespace CyreNex.Client.App.Views.Modules
{
    public partial class DashboardView : Avalonia.Controls.UserControl
    {
        private partial class XamlClosure_31
        {
            /// <summary>
            /// Produces a three-column row: a label that takes the remaining width, a count and an
            /// amount that size to their content. The parent stack pushed here must be popped in
            /// reverse order before returning, or later markup extensions would see the wrong
            /// parent.
            /// </summary>
            public static object Build_3(IServiceProvider serviceProvider)
            {
                // The context is shared by every markup extension below and carries the parent
                // stack and the current target property.
                var context = CreateContext(serviceProvider);
                context.IntermediateRoot = new Grid();
                var grid = (Grid)context.IntermediateRoot;
                ((ISupportInitialize)grid).BeginInit();
                context.PushParent(grid);
                // Star, Auto, Auto: with a 300-pixel-wide row and the last two columns measuring
                // 60 and 80, the label column receives the remaining 160.
                grid.ColumnDefinitions = new ColumnDefinitions
                {
                    new ColumnDefinition(new GridLength(1, GridUnitType.Star)),
                    new ColumnDefinition(new GridLength(0, GridUnitType.Auto)),
                    new ColumnDefinition(new GridLength(0, GridUnitType.Auto))
                };
                // A fixed height keeps every row the same size whatever the font metrics of its
                // text.
                grid.Height = 32;

                var labelText = new TextBlock();
                ((ISupportInitialize)labelText).BeginInit();
                // The child is added before its bindings are resolved, so it already sits in the
                // visual tree under the grid.
                grid.Children.Add(labelText);
                context.PushParent(labelText);
                Grid.SetColumn(labelText, 0);
                // The path goes through an accessor that listens for property-change
                // notifications, so the text follows updates on the source object.
                var labelExtension = new CompiledBindingExtension(new CompiledBindingPathBuilder()
                    .Property(XamlIlHelpers.zzw(), PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)
                    .Build());
                // The target property is set only for the ProvideValue call and cleared right
                // after, so the next extension does not see a stale target.
                context.ProvideTargetProperty = TextBlock.TextProperty;
                CompiledBinding labelBinding = labelExtension.ProvideValue(context);
                context.ProvideTargetProperty = null;
                labelText.Bind(TextBlock.TextProperty, labelBinding);
                labelText.VerticalAlignment = VerticalAlignment.Center;
                context.PopParent();
                ((ISupportInitialize)labelText).EndInit();

                var countText = new TextBlock();
                ((ISupportInitialize)countText).BeginInit();
                grid.Children.Add(countText);
                context.PushParent(countText);
                Grid.SetColumn(countText, 1);
                var countExtension = new CompiledBindingExtension(new CompiledBindingPathBuilder()
                    .Property(XamlIlHelpers.zzz(), PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)
                    .Build());
                // The formatted count is the number followed by the literal text, for example 12
                // becomes "12 fact.".
                countExtension.StringFormat = "{0} fact.";
                context.ProvideTargetProperty = TextBlock.TextProperty;
                CompiledBinding countBinding = countExtension.ProvideValue(context);
                context.ProvideTargetProperty = null;
                countText.Bind(TextBlock.TextProperty, countBinding);
                // The brush is looked up by resource key through the same context, using the
                // parents currently pushed.
                var secondaryBrushExtension = new StaticResourceExtension("TextSecondaryBrush");
                context.ProvideTargetProperty = TextBlock.ForegroundProperty;
                object secondaryBrush = secondaryBrushExtension.ProvideValue(context);
                context.ProvideTargetProperty = null;
                XamlDynamicSetters.accs(countText, secondaryBrush);
                countText.FontSize = 11;
                // Horizontal margins of 8 on both sides separate the count from the label and from
                // the amount.
                countText.Margin = new Thickness(8, 0, 8, 0);
                countText.VerticalAlignment = VerticalAlignment.Center;
                context.PopParent();
                ((ISupportInitialize)countText).EndInit();

                var amountText = new TextBlock();
                ((ISupportInitialize)amountText).BeginInit();
                grid.Children.Add(amountText);
                context.PushParent(amountText);
                Grid.SetColumn(amountText, 2);
                var amountExtension = new CompiledBindingExtension(new CompiledBindingPathBuilder()
                    .Property(XamlIlHelpers.aaac(), PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)
                    .Build());
                // C2 formats as currency with two decimals under the current culture, for example
                // 1234.5 becomes a culture-specific form of 1,234.50.
                amountExtension.StringFormat = "{0:C2}";
                // When the bound value is null, a dash is shown instead of a formatted amount.
                amountExtension.TargetNullValue = "—";
                context.ProvideTargetProperty = TextBlock.TextProperty;
                CompiledBinding amountBinding = amountExtension.ProvideValue(context);
                context.ProvideTargetProperty = null;
                amountText.Bind(TextBlock.TextProperty, amountBinding);
                amountText.FontWeight = FontWeight.SemiBold;
                amountText.VerticalAlignment = VerticalAlignment.Center;
                context.PopParent();
                ((ISupportInitialize)amountText).EndInit();

                // Pops the grid itself, balancing the first PushParent, before EndInit completes
                // initialization.
                context.PopParent();
                ((ISupportInitialize)grid).EndInit();
                return grid;
            }

            /// <summary>
            /// Produces a three-column row for a ranked entry: rank on the left, a name that takes
            /// the remaining width, and revenue on the right.
            /// </summary>
            public static object Build_4(IServiceProvider serviceProvider)
            {
                var context = CreateContext(serviceProvider);
                context.IntermediateRoot = new Grid();
                var grid = (Grid)context.IntermediateRoot;
                ((ISupportInitialize)grid).BeginInit();
                context.PushParent(grid);
                // Auto, Star, Auto places the flexible column in the middle, so only the name
                // grows or shrinks with the row width.
                grid.ColumnDefinitions = new ColumnDefinitions
                {
                    new ColumnDefinition(new GridLength(0, GridUnitType.Auto)),
                    new ColumnDefinition(new GridLength(1, GridUnitType.Star)),
                    new ColumnDefinition(new GridLength(0, GridUnitType.Auto))
                };
                grid.Height = 32;

                var rankText = new TextBlock();
                ((ISupportInitialize)rankText).BeginInit();
                grid.Children.Add(rankText);
                context.PushParent(rankText);
                Grid.SetColumn(rankText, 0);
                // Unlike the first layout, these bindings name the source property as a string
                // that is resolved against the data context when bound, so a renamed property is
                // not caught before run time.
                var rankLabelExtension = new ReflectionBindingExtension("RankLabel");
                context.ProvideTargetProperty = TextBlock.TextProperty;
                ReflectionBinding rankLabelBinding = rankLabelExtension.ProvideValue(context);
                context.ProvideTargetProperty = null;
                rankText.Bind(TextBlock.TextProperty, rankLabelBinding);
                // The rank foreground comes from the data item, so each row can color its rank
                // differently.
                var rankColorExtension = new ReflectionBindingExtension("RankColor");
                context.ProvideTargetProperty = TextBlock.ForegroundProperty;
                ReflectionBinding rankColorBinding = rankColorExtension.ProvideValue(context);
                context.ProvideTargetProperty = null;
                rankText.Bind(TextBlock.ForegroundProperty, rankColorBinding);
                rankText.FontWeight = FontWeight.Bold;
                rankText.VerticalAlignment = VerticalAlignment.Center;
                // A right margin of 8 keeps the rank from touching the name.
                rankText.Margin = new Thickness(0, 0, 8, 0);
                context.PopParent();
                ((ISupportInitialize)rankText).EndInit();

                var nameText = new TextBlock();
                ((ISupportInitialize)nameText).BeginInit();
                grid.Children.Add(nameText);
                context.PushParent(nameText);
                Grid.SetColumn(nameText, 1);
                var nameExtension = new ReflectionBindingExtension("Name");
                context.ProvideTargetProperty = TextBlock.TextProperty;
                ReflectionBinding nameBinding = nameExtension.ProvideValue(context);
                context.ProvideTargetProperty = null;
                nameText.Bind(TextBlock.TextProperty, nameBinding);
                nameText.VerticalAlignment = VerticalAlignment.Center;
                // A long name is cut with an ellipsis instead of pushing the revenue column out of
                // view.
                nameText.TextTrimming = TextTrimming.CharacterEllipsis;
                context.PopParent();
                ((ISupportInitialize)nameText).EndInit();

                var revenueText = new TextBlock();
                ((ISupportInitialize)revenueText).BeginInit();
                grid.Children.Add(revenueText);
                context.PushParent(revenueText);
                Grid.SetColumn(revenueText, 2);
                var revenueExtension = new ReflectionBindingExtension("RevenueText");
                context.ProvideTargetProperty = TextBlock.TextProperty;
                ReflectionBinding revenueBinding = revenueExtension.ProvideValue(context);
                context.ProvideTargetProperty = null;
                revenueText.Bind(TextBlock.TextProperty, revenueBinding);
                revenueText.FontWeight = FontWeight.SemiBold;
                revenueText.VerticalAlignment = VerticalAlignment.Center;
                // The revenue color is fixed from a packed ARGB value rather than a resource or
                // binding, so it does not change with the theme.
                revenueText.Foreground = new ImmutableSolidColorBrush(0xFF27AE60u);
                context.PopParent();
                ((ISupportInitialize)revenueText).EndInit();

                // Closes the grid last, after every child has completed its own EndInit.
                context.PopParent();
                ((ISupportInitialize)grid).EndInit();
                return grid;
            }
        }
    }
}
