/*
 * Builds the kitchen ticket cards of the restaurant view in code. A wrap-panel template lets cards
 * flow side by side. Each card is a bordered stack whose bindings resolve against one ticket as
 * its data context. Inside each card, an items control renders the ticket's courses through a
 * second template. Themed brushes are looked up on this view instance while a card is being built,
 * so ticket templates depend on the view's resource tree holding those keys.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;

namespace CyreNex.Client.App.Views.Modules;

public partial class RestaurantView:Avalonia.Controls.UserControl {
	/// <summary>
	/// One immutable brush instance is shared by every card's status and notes text.
	/// </summary>
	private static readonly IBrush KitchenAccentBrush=new ImmutableSolidColorBrush(0xFF9A5B00u);

	private static ITemplate<Panel?> CreateKitchenTicketsPanel() {
		return new FuncTemplate<Panel?>(() => new WrapPanel());
	}

	private IDataTemplate CreateKitchenTicketTemplate() {
		// Typed on object, so any item is accepted and each binding resolves by property name. The
		// template is an instance method because building a card needs this view's resources and
		// click handlers.
		return new FuncDataTemplate<object>((_, _) => BuildKitchenTicket());
	}

	private static IDataTemplate CreateKitchenCourseTemplate() {
		return new FuncDataTemplate<KitchenCourse>((_, _) => BuildKitchenCourse());
	}

	private void SetStaticResource(AvaloniaObject target, AvaloniaProperty property, string key) {
		// The resource is looked up once, when the call is made, starting from this view. The
		// found value is set directly rather than kept as a live resource reference.
		target.SetValue(property, this.FindResource(key));
	}

	private Control BuildKitchenTicket() {
		Border card=new Border {
			Width=330,
			Margin=new Thickness(0, 0, 12, 12),
			Background=new ImmutableSolidColorBrush(uint.MaxValue),
			CornerRadius=new CornerRadius(8),
			BorderThickness=new Thickness(1),
			Padding=new Thickness(16)
		};
		SetStaticResource(card, Border.BorderBrushProperty, "BorderBrush");

		StackPanel content=new StackPanel { Spacing=8 };
		card.Child=content;

		// The "*,Auto" columns give the titles all remaining width, while the status column takes
		// only what it needs.
		Grid header=new Grid { ColumnDefinitions=new ColumnDefinitions("*,Auto") };

		TextBlock title=new TextBlock { FontWeight=FontWeight.Bold, FontSize=16 };
		title.Bind(TextBlock.TextProperty, new Binding("TableName"));

		TextBlock elapsed=new TextBlock { FontSize=11 };
		elapsed.Bind(TextBlock.TextProperty, new Binding("ElapsedLabel"));
		SetStaticResource(elapsed, TextBlock.ForegroundProperty, "TextSecondaryBrush");

		StackPanel titles=new StackPanel();
		titles.Children.Add(title);
		titles.Children.Add(elapsed);
		header.Children.Add(titles);

		TextBlock status=new TextBlock {
			FontWeight=FontWeight.SemiBold,
			VerticalAlignment=VerticalAlignment.Center,
			Foreground=KitchenAccentBrush
		};
		Grid.SetColumn(status, 1);
		status.Bind(TextBlock.TextProperty, new Binding("StatusLabel"));
		header.Children.Add(status);

		content.Children.Add(header);

		TextBlock details=new TextBlock { FontSize=12 };
		details.Bind(TextBlock.TextProperty, new Binding("WaiterName"));
		SetStaticResource(details, TextBlock.ForegroundProperty, "TextSecondaryBrush");
		content.Children.Add(details);

		ItemsControl courses=new ItemsControl { ItemTemplate=CreateKitchenCourseTemplate() };
		courses.Bind(ItemsControl.ItemsSourceProperty, new Binding("Courses"));
		content.Children.Add(courses);

		TextBlock notes=new TextBlock {
			FontSize=11,
			Foreground=KitchenAccentBrush,
			TextWrapping=TextWrapping.Wrap
		};
		notes.Bind(TextBlock.TextProperty, new Binding("Notes"));
		content.Children.Add(notes);

		StackPanel actions=new StackPanel { Orientation=Orientation.Horizontal, Spacing=8 };

		Button readyButton=new Button { Content="Prête" };
		readyButton.Classes.Add("ghost");
		readyButton.Click+=OnMarkReady;
		// A binding with no path sets Tag to the data context itself, so the click handler
		// receives the ticket behind the clicked card.
		readyButton.Bind(Control.TagProperty, new Binding());
		// Each button is shown only while its flag is true, so a card can show either button, both
		// or neither.
		readyButton.Bind(Visual.IsVisibleProperty, new Binding("CanMarkReady"));
		actions.Children.Add(readyButton);

		Button serveButton=new Button { Content="Servie" };
		serveButton.Classes.Add("primary");
		serveButton.Click+=OnServe;
		serveButton.Bind(Control.TagProperty, new Binding());
		serveButton.Bind(Visual.IsVisibleProperty, new Binding("CanServe"));
		actions.Children.Add(serveButton);

		content.Children.Add(actions);

		return card;
	}

	/// <summary>
	/// Each course row stacks the course name, styled with the label class, above a wrapping
	/// summary of its items.
	/// </summary>
	private static Control BuildKitchenCourse() {
		StackPanel row=new StackPanel { Margin=new Thickness(0, 4, 0, 0) };

		TextBlock name=new TextBlock();
		name.Bind(TextBlock.TextProperty, new Binding("Name"));
		name.Classes.Add("label");
		row.Children.Add(name);

		TextBlock items=new TextBlock { TextWrapping=TextWrapping.Wrap };
		items.Bind(TextBlock.TextProperty, new Binding("ItemsSummary"));
		row.Children.Add(items);

		return row;
	}
}
