/*
 * Builds a task execution step's body in code each time the binding context changes. When the
 * context is a step view model with an Item, it picks a view for the item's action type. It stacks
 * that view in a five-row grid with any exception messages, a border, nested conditional step
 * views and conditional section views, and installs the grid in DynamicContentContainer. Any other
 * context gets a red placeholder label instead.
 */
using Pelrolia.Field.Common.Tasks.Actions.AssignTag;
using Pelrolia.Field.Common.Tasks.Actions.Check;
using Pelrolia.Field.Common.Tasks.Actions.Comment;
using Pelrolia.Field.Common.Tasks.Actions.End;
using Pelrolia.Field.Common.Tasks.Actions.File;
using Pelrolia.Field.Common.Tasks.Actions.Geolocate;
using Pelrolia.Field.Common.Tasks.Actions.Inventory;
using Pelrolia.Field.Common.Tasks.Actions.Photo;
using Pelrolia.Field.Common.Tasks.Actions.Verify;
using Pelrolia.Field.Common.Tasks.Exceptions;
using Pelrolia.Field.Common.Tasks.ExecutionSection;
using Pelrolia.Inventory.Tasking.Engine.Templates.Views;

namespace Pelrolia.Field.Common.Tasks.ExecutionStep;

public partial class TaskExecutionStepView
{
    public TaskExecutionStepView()
    {
        InitializeComponent();
        // The view model is only known once BindingContext is assigned, so building waits for this
        // event, and each reassignment rebuilds the whole layout.
        BindingContextChanged += OnBindingContextChanged;
    }

    private void OnBindingContextChanged(object? sender, EventArgs e)
    {
        // Both tests are required because the switch below reads Item.Action; a context of another
        // type, or one with no Item, falls to the placeholder branch.
        if (BindingContext is TaskExecutionStepViewModel viewModel && viewModel.Item != null)
        {
            try
            {
                // Debugging: Log to confirm ViewModel is set and dynamic content is rendering
                Console.WriteLine($"Dynamic Content Rendering for Action Type: {viewModel.Item.Action}");

                // Most action views bind to the Item rather than the step view model. Info gets an
                // empty ContentView, and End gets an EndActionView with no context set here. Any
                // unmatched value, such as an enum member added later, yields an orange label
                // rather than throwing from the switch.
                View dynamicContent = viewModel.Item.Action switch
                {
                    // Step (Info) elements are designed only to display information. As such
                    // no specialized views are necessary.
                    ActionTypeEnum.Info => new ContentView(),
                    ActionTypeEnum.Geolocate => new GeolocateActionView
                    {
                        BindingContext = viewModel.Item
                    },
                    ActionTypeEnum.AssignTag => new AssignTagView
                    {
                        BindingContext = viewModel.Item
                    },
                    ActionTypeEnum.Check => new CheckActionView
                    {
                        BindingContext = viewModel.Item
                    },
                    ActionTypeEnum.Verify => new VerifyActionView
                    {
                        BindingContext = viewModel.Item
                    },
                    ActionTypeEnum.Photo => new PhotoActionView
                    {
                        BindingContext = viewModel.Item
                    },
                    ActionTypeEnum.File => new FileActionView
                    {
                        BindingContext = viewModel.Item
                    },
                    ActionTypeEnum.Comment => new CommentActionView
                    {
                        BindingContext = viewModel.Item
                    },
                    ActionTypeEnum.Inventory => new InventoryActionView
                    {
                        BindingContext = viewModel.Item
                    },
                    ActionTypeEnum.End => new EndActionView(),
                    _ => new Label { Text = "Unsupported Action Type", TextColor = Colors.Orange }
                };


                // Each part has a fixed row: 0 action, 1 exceptions, 2 border, 3 conditional
                // steps, 4 conditional sections. All rows are Auto, so an optional part that is
                // skipped takes no height instead of leaving a gap.
                var layout = new Grid
                {
                    Padding = new Thickness(0, 10, 10, 0),
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Star }
                    },
                    RowDefinitions =
                    {
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto }
                    }
                };

                // Dynamic content is the view of the action.
                dynamicContent.Margin = new Thickness(10);
                layout.Children.Add(dynamicContent);
                // Row is an attached property read at layout time, so setting it after Add still
                // places the child correctly.
                Grid.SetRow(dynamicContent, 0);

                // Exception messages
                if (viewModel.Exceptions.Any())
                {
                    // These views are built once from Exceptions as it stands now. Entries added
                    // later do not appear until the binding context changes again and the layout
                    // is rebuilt.
                    var exceptionLayout = new StackLayout
                    {
                        BindingContext = viewModel
                    };

                    foreach (var exception in viewModel.Exceptions)
                    {
                        // Each exception view binds to its own exception object, not to the step.
                        var exceptionView = new TaskExecutionExceptionView
                        {
                            BindingContext = exception
                        };
                        exceptionLayout.Children.Add(exceptionView);
                    }


                    layout.Children.Add(exceptionLayout);
                    Grid.SetRow(exceptionLayout, 1);
                }

                // Border around the execution path
                var border = new Border
                {
                    Margin = new Thickness(0, 10, 0, 0),
                    StrokeThickness = 1,
                    Stroke = (Color)Application.Current!.Resources["GrayBorder"]
                };


                // The border goes into row 2 on every build, even when no conditional steps or
                // sections follow it. Its stroke comes from the GrayBorder entry in application
                // resources, so that key must be defined there.
                layout.Children.Add(border);
                Grid.SetRow(border, 2);

                if (viewModel.ConditionalSteps.Any())
                {
                    var conditionalStepsLayout = new StackLayout();
                    foreach (var conditionalStep in viewModel.ConditionalSteps)
                    {
                        // A view is added for each entry without checking its Triggered flag. Each
                        // view binds to one ConditionalStepViewModel from the step's list.
                        var stepView = new ConditionalStepView
                        {
                            BindingContext = conditionalStep
                        };
                        conditionalStepsLayout.Children.Add(stepView);
                    }

                    layout.Children.Add(conditionalStepsLayout);
                    Grid.SetRow(conditionalStepsLayout, 3);
                }

                // Execution section path
                if (viewModel.ConditionalSections.Any())
                {
                    var conditionalSectionsLayout = new StackLayout();
                    foreach (var section in viewModel.ConditionalSections)
                    {
                        // Sections follow the same pattern: one ConditionalSectionView per entry,
                        // each bound to its own section.
                        var sectionView = new ConditionalSectionView
                        {
                            BindingContext = section
                        };
                        conditionalSectionsLayout.Children.Add(sectionView);
                    }

                    layout.Children.Add(conditionalSectionsLayout);
                    Grid.SetRow(conditionalSectionsLayout, 4);
                }

                // Setting Content replaces whatever an earlier context built, so repeated rebuilds
                // do not pile up.
                DynamicContentContainer.Content = layout;
            }
            catch (Exception)
            {
            }
        }
        else
        {
            Console.WriteLine("BindingContext is not TaskExecutionStepViewModel or Item is null.");
            // The placeholder also replaces any previous content, so switching to an unsuitable
            // context leaves no stale step on screen.
            DynamicContentContainer.Content = new Label
            {
                Text = "No Content Available",
                TextColor = Colors.Red
            };
        }
    }
}
