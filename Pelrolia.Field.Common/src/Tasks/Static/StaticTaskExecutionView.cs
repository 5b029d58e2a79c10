/*
 * Renders a read-only view of a task execution. Setting ExecutionItem rebuilds the whole content:
 * one collapsible block per section, or a red error panel when the item is null or building fails.
 * Tapping a section header toggles it. Expanding builds views for the section's touched steps, and
 * collapsing discards them, so step views are rebuilt on every expand. Each step view is chosen by
 * action type, with the step's ExecutionItem converted by ToObject into the matching execution
 * class, and is followed by its triggered exceptions, conditional steps and conditional sections,
 * the last two built by recursing into BuildStep and BuildSection. Styles and colors are looked up
 * by key in the application resources each time a view is built.
 */
using System;
using System.Globalization;
using System.Linq;
using Pelrolia.Field.Core.Logs;
using Pelrolia.Inventory.Tasking.Engine.Execution.Actions.Check;
using Pelrolia.Inventory.Tasking.Engine.Execution.Actions.Verify;
using Pelrolia.Inventory.Tasking.Engine.Execution.Views;
using Pelrolia.Inventory.Tasking.Engine.Templates.Views;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Maps;
using Microsoft.Maui.Devices.Sensors;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Maps;
using Newtonsoft.Json.Linq;
using Map = Microsoft.Maui.Controls.Maps.Map;

namespace Pelrolia.Field.Common.Tasks.Static
{
    /// <summary>
    /// Builds no markup. All child views are created in code whenever ExecutionItem changes, and
    /// each build replaces Content as a whole.
    /// </summary>
    public class StaticTaskExecutionView : ContentView
    {
        /// <summary>
        /// OneWay, with OnExecutionItemChanged as the change callback. The callback runs only when
        /// the new value differs from the old one, so setting the same item again does not rebuild
        /// the view.
        /// </summary>
        public static readonly BindableProperty ExecutionItemProperty =
            BindableProperty.Create("ExecutionItem", typeof(TaskExecutionItem), typeof(StaticTaskExecutionView), default(TaskExecutionItem), BindingMode.OneWay, null, OnExecutionItemChanged);

        public TaskExecutionItem ExecutionItem
        {
            get { return (TaskExecutionItem)GetValue(ExecutionItemProperty); }
            set { SetValue(ExecutionItemProperty, value); }
        }

        /// <summary>
        /// A TaskExecutionItem builds the section list. Null or any other value shows the error
        /// panel instead, replacing whatever was shown before.
        /// </summary>
        private static void OnExecutionItemChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is StaticTaskExecutionView staticView)
            {
                if (newValue is TaskExecutionItem task)
                {
                    staticView.BuildStaticItem(task);
                }
                else
                {
                    staticView.BuildErrorDisplay();
                }
            }
            else
            {
                (bindable as StaticTaskExecutionView)?.BuildErrorDisplay();
            }
        }

        /// <summary>
        /// Replaces Content with a danger-styled frame holding a heading and a fixed message. It is
        /// used both for a missing item and when section building throws.
        /// </summary>
        private void BuildErrorDisplay()
        {
            var frame = new Frame
            {
                Style = Application.Current.Resources["DangerFrame"] as Style,
                Margin = new Thickness(10, 0, 10, 0),
                Content = new VerticalStackLayout
                    {
                        Children =
                        {
                            new Label()
                            {
                                Style = Application.Current.Resources["H5Danger"] as Style,
                                Text = "ERROR"
                            },
                            new Label()
                            {
                                Style = Application.Current.Resources["sub1"] as Style,
                                TextColor = (Color)Application.Current.Resources["Red"],
                                Text = "An error occurred while loading the task. Please try again or contact support if the issue persists."
                            }
                        }
                    }
            };

            Content = frame;
        }

        /// <summary>
        /// Only section headers and their hidden containers are built here; step views are made
        /// later, when a section is expanded. Content is assigned only after the loop ends, so a
        /// null Sections or a throwing section never shows a partial list: the catch swaps in the
        /// error panel.
        /// </summary>
        private void BuildStaticItem(TaskExecutionItem task)
        {
            try
            {
                var stackLayout = new VerticalStackLayout();

                foreach(var section in task.Sections)
                {
                    stackLayout.Children.Add(BuildSection(section));
                }

                Content = stackLayout;
            }
            catch (Exception ex)
            {
                BuildErrorDisplay();
            }
        }

        /// <summary>
        /// Returns the header grid stacked above an empty, hidden content stack. The grid has 3
        /// columns and 2 rows: the name sits in column 0, both chevron labels share the cell at
        /// column 2 with one visible at a time, and the description spans all columns on row 1,
        /// shown only while expanded.
        /// </summary>
        private View BuildSection(TaskExecutionSection section)
        {
            var sectionStack = new VerticalStackLayout()
            {
                Margin = new Thickness(0, 10, 0, 0)
            };

            var sectionHeader = new Grid
            {
                Padding = 10,
                Margin = new Thickness(0, 10, 0, 0),
                ColumnDefinitions =
            {
                 new ColumnDefinition { Width = GridLength.Star },
                 new ColumnDefinition { Width = GridLength.Auto },
                 new ColumnDefinition { Width = GridLength.Auto }
            },
                RowDefinitions =
            {
                new RowDefinition { Height = GridLength.Auto },
                new RowDefinition { Height = GridLength.Auto },
            }
            };

            // Captured by the tap handler below, so each section keeps its own open or closed
            // state for the life of this view, including nested conditional sections.
            bool isExpanded = false;

            var sectionLabel = new Label { Text = section.Name, Style = Application.Current.Resources["h5"] as Style, VerticalTextAlignment = TextAlignment.Center };

            sectionHeader.Add(sectionLabel, 0, 0);

            var chevronRight = new Label
            {
                Text = "\uf054",
                FontFamily = "FASolid",
                FontSize = 18,
                VerticalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(10, 0),
                IsVisible = true
            };

            sectionHeader.Add(chevronRight, 2, 0);

            var chevronDown = new Label
            {
                Text = "\uf078",
                FontFamily = "FASolid",
                FontSize = 18,
                VerticalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(10, 0),
                IsVisible = false
            };

            // Placed in the same cell as chevronRight. The tap handler flips the two so exactly
            // one is visible.
            sectionHeader.Add(chevronDown, 2, 0);

            var descriptionLabel = new Label { Margin = new Thickness(0, 3), Style = Application.Current.Resources["sub1"] as Style, Text = section.Description, IsVisible = false };

            sectionHeader.Add(descriptionLabel, 0, 1);
            Grid.SetColumnSpan(descriptionLabel, 3);

            // Left empty until the first expand; it is filled by the tap handler, not here.
            var expandedContent = new VerticalStackLayout() { IsVisible = false, Margin = new Thickness(10, 0, 0, 0) };

            var tapGestureRecognizer = new TapGestureRecognizer();
            // Each tap inverts isExpanded and sets the four visibilities from it. Traced: the
            // first tap sets true, hides chevronRight, shows chevronDown, the description and the
            // content, then fills the content; the second tap sets false, reverses those and
            // clears the children.
            tapGestureRecognizer.Tapped += (s, e) =>
            {
                isExpanded = !isExpanded;
                chevronRight.IsVisible = !isExpanded;
                chevronDown.IsVisible = isExpanded;
                descriptionLabel.IsVisible = isExpanded;
                expandedContent.IsVisible = isExpanded;

                // The emptiness check keeps steps from being added twice. Because collapsing
                // clears the stack, every expand rebuilds from the current step objects.
                if (isExpanded && !expandedContent.Children.Any())
                {
                    // Only steps whose IsTouched is true are shown. The x?. test already drops
                    // null entries, so the null check inside never fails.
                    foreach (var step in section.Steps.Where(x => x?.IsTouched == true))
                    {
                        if (step is not null)
                        {
                            expandedContent.Children.Add(BuildStep(step));
                        }
                    }
                }
                else if (!isExpanded)
                {
                    // Drops the built step views while the section is collapsed; the next expand
                    // builds them again.
                    expandedContent.Children.Clear();
                }
            };
            
            // The recognizer sits on the whole header grid, so a tap on the name, a chevron or the
            // description toggles the section.
            sectionHeader.GestureRecognizers.Add(tapGestureRecognizer);

            sectionStack.Children.Add(sectionHeader);
            sectionStack.Children.Add(expandedContent);

            return sectionStack;
        }

        /// <summary>
        /// Returns null for a null step, and callers skip that. Otherwise it returns a vertical
        /// stack holding, in order, the action view, the triggered exceptions, the triggered
        /// conditional steps and the triggered conditional sections. Nested steps and sections
        /// recurse, so depth follows the task's nesting.
        /// </summary>
        private View BuildStep(TaskExecutionStep step)
        {
            if(step is null)
            {
                return null;
            }

            var actionStack = new VerticalStackLayout()
            {
                Margin = new Thickness(0, 5, 0, 0)
            };

            // An action type not listed here gives null, which leaves the stack without an action
            // view. Exceptions and conditional items are still added.
            View stepView = step.ActionType switch
            {
                ActionTypeEnum.Geolocate => BuildGeolocateStep(step.ExecutionItem.ToObject<Inventory.Tasking.Engine.Execution.Actions.Geolocate.GeolocateActionExecution>()),
                ActionTypeEnum.AssignTag => BuildAssignTagStep(step.ExecutionItem.ToObject<Inventory.Tasking.Engine.Execution.Actions.AssignTag.AssignTagExecution>()),
                ActionTypeEnum.Check => BuildCheckStep(step.ExecutionItem.ToObject<CheckActionExecution>()),
                ActionTypeEnum.Verify => BuildVerifyStep(step.ExecutionItem.ToObject<VerifyActionExecution>()),
                ActionTypeEnum.Photo => BuildPhotoStep(step.ExecutionItem.ToObject<Inventory.Tasking.Engine.Execution.Actions.Photo.PhotoActionExecution>()),
                ActionTypeEnum.File => BuildFileStep(step.ExecutionItem.ToObject<Inventory.Tasking.Engine.Execution.Actions.File.FileActionExecution>()),
                ActionTypeEnum.Comment => BuildCommentStep(step.ExecutionItem.ToObject<Inventory.Tasking.Engine.Execution.Actions.Comment.CommentExecution>()),
                _ => null
            };

            if(stepView is not null)
            {
                actionStack.Children.Add(stepView);
            }

            // Untriggered exceptions are never built, so the IsVisible flag set in BuildException
            // is always true on this path.
            foreach(var exception in step.Exceptions.Where(x => x.Triggered))
            {
                var exceptionView = BuildException(exception);

                if(exceptionView is not null)
                {
                    actionStack.Children.Add(exceptionView);
                }
            }

            // A conditional step whose Step is null yields null from BuildStep and is skipped.
            foreach(var conditionalStep in step.ConditionalSteps.Where(x => x.Triggered))
            {
                var conditionalStepView = BuildStep(conditionalStep.Step);

                if(conditionalStepView is not null)
                {
                    actionStack.Children.Add(conditionalStepView);
                }
            }

            // Each conditional section gets its own collapsible header with separate expand state,
            // nested inside this step's stack.
            foreach(var conditionalSection in step.ConditionalSections.Where(x => x.Triggered))
            {
                var conditionalSectionView = BuildSection(conditionalSection.Section);

                if(conditionalSectionView is not null)
                {
                    actionStack.Children.Add(conditionalSectionView);
                }
            }

            return actionStack;
        }

        /// <summary>
        /// Lays out a two-column grid: a fixed 40-unit column holds a "!" glyph, and a star column
        /// holds the name and the description, rendered as HTML. The grid is wrapped in a danger
        /// frame.
        /// </summary>
        private View BuildException(TaskExecutionException exception)
        {
            if(exception is null)
            {
                return null;
            }

            var grid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(40) },
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };

            grid.Add(new Label
            {
                Text = "!",
                FontFamily = "FALight",
                FontSize = 26,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            }, 0, 0);

            grid.Add(new VerticalStackLayout
            {
                Children =
                {
                    new Label
                    {
                        Text = exception.Name,
                        Style = Application.Current.Resources["h4"] as Style
                    },
                    new Label
                    {
                        Text = exception.Description,
                        Style = Application.Current.Resources["h6"] as Style,
                        TextType = TextType.Html
                    }
                }
            }, 1, 0);

            // Hidden when the exception is not triggered.
            var frame = new Frame
            {
                Margin = new Thickness(10, 10, 10, 5),
                Style = Application.Current.Resources["DangerFrame"] as Style,
                IsVisible = exception.Triggered,
                Content = grid
            };

            return frame;
        }

        /// <summary>
        /// The whole border is hidden when FileName is null or empty. Otherwise it shows a green
        /// file glyph above the file name.
        /// </summary>
        private View BuildFileStep(Inventory.Tasking.Engine.Execution.Actions.File.FileActionExecution fileStep)
        {
            var fileView = new Border
            {
                Style = Application.Current.Resources["EntryFrameSuccess"] as Style,
                IsVisible = !string.IsNullOrEmpty(fileStep.FileName),
                Content = new VerticalStackLayout
                {
                    Margin = new Thickness(0, 10, 0, 0),
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    Children =
                    {
                        new Label
                        {
                            Text = "\uf15b",
                            TextColor = (Color)Application.Current.Resources["Green"],
                            FontFamily = "FASolid",
                            FontSize = 45,
                            VerticalOptions = LayoutOptions.Center,
                            HorizontalOptions = LayoutOptions.Center
                        },
                        new Label
                        {
                            Text = fileStep.FileName,
                            Style = Application.Current.Resources["h6"] as Style,
                            Margin = new Thickness(0, 10, 0, 0),
                            VerticalOptions = LayoutOptions.Center,
                            HorizontalOptions = LayoutOptions.Center
                        }
                    }
                }
            };

            return fileView;
        }

        /// <summary>
        /// The statement is rendered as HTML. A null comment shows the fixed fallback text, while
        /// an empty string shows a blank label.
        /// </summary>
        private View BuildCommentStep(Inventory.Tasking.Engine.Execution.Actions.Comment.CommentExecution commentStep)
        {
            var commentView = new VerticalStackLayout()
            {
                Margin = new Thickness(0, 10, 0, 0),
                Children =
                {
                    new Label
                    {
                        Margin = new Thickness(5, 0, 0, 0),
                        Style = Application.Current.Resources["sub1"] as Style,
                        Text = commentStep.Statement,
                        TextType = TextType.Html
                    },
                    new Label
                    {
                        Margin = new Thickness(5, 0, 0, 0),
                        Style = Application.Current.Resources["h6"] as Style,
                        Text = commentStep.Comment ?? "No comment available.",
                        TextColor = Colors.Gray
                    }
                }
            };

            return commentView;
        }

        /// <summary>
        /// The category label is always added. The image follows only if locating the file
        /// succeeds.
        /// </summary>
        private View BuildPhotoStep(Inventory.Tasking.Engine.Execution.Actions.Photo.PhotoActionExecution step)
        {
            var stack = new VerticalStackLayout()
            {
                Margin = new Thickness(0, 10, 0, 0)
            };

            var categoryLabel = new Label
            {
                Text = step.Category,
                Style = Application.Current.Resources["h6"] as Style,
                Margin = new Thickness(0, 0, 0, 5)
            };

            stack.Children.Add(categoryLabel);

            try
            {
                // Any exception from FindFile or from building the image lands in the catch, which
                // adds a warning badge in place of the picture. Nothing is rethrown.
                var imagePath = DirectoryHelpers.FindFile(step.FileId);

                var image = new Image
                {
                    Source = imagePath,
                    Aspect = Aspect.AspectFill,
                    HeightRequest = 200,
                    Margin = new Thickness(5),
                    BackgroundColor = Colors.LightGray
                };

                stack.Children.Add(image);
            }
            catch(Exception ex)
            {
                stack.Children.Add(new Frame
                {                    
                    Style = Application.Current.Resources["WarningBadge"] as Style,
                    Margin = new Thickness(5, 0),
                    Content = new Label
                    {
                        Text = "Photo not available.",
                        Style = Application.Current.Resources["H6Warning"] as Style,
                        HorizontalOptions = LayoutOptions.Center,
                        VerticalOptions = LayoutOptions.Center
                    }
                });
            }

            return stack;
        }

        /// <summary>
        /// Builds one horizontal row: status icon, name, then five badges. Each badge method
        /// returns an empty Label when it has nothing to show, so the row adds all of them without
        /// checks.
        /// </summary>
        private View BuildVerifyStep(VerifyActionExecution verifyStep)
        {
            var stack = new VerticalStackLayout()
            {
                Margin = new Thickness(0, 10, 0, 0)
            };

            var badgeStack = new HorizontalStackLayout
            {
                Spacing = 10,
                VerticalOptions = LayoutOptions.Center
            };

            badgeStack.Children.Add(BuildStatusIcon(verifyStep));
            badgeStack.Children.Add(new Label
            {
                Text = verifyStep.Name ?? "",
                Style = Application.Current.Resources["h6"] as Style,
                LineBreakMode = LineBreakMode.WordWrap,
                VerticalOptions = LayoutOptions.Center
            });

            badgeStack.Children.Add(BuildOriginalValueBadge(verifyStep));
            badgeStack.Children.Add(BuildChangeIcon(verifyStep));
            badgeStack.Children.Add(BuildUpdatedValueBadge(verifyStep));
            badgeStack.Children.Add(BuildUnknownBadge(verifyStep));
            badgeStack.Children.Add(BuildNotApplicableBadge(verifyStep));

            stack.Children.Add(badgeStack);

            // The date row appears only when the action requires a date and either an exact date
            // or a non-null approximation is present.
            if (verifyStep.RequireDateWhenChanged)
            {
                if (verifyStep.DateChanged.HasValue || verifyStep.ApproximatedDateChanged is not null)
                {
                    stack.Children.Add(BuildDateChangedView(verifyStep));
                }
            }

            return stack;
        }

        /// <summary>
        /// Icon and color are picked independently. Traced: verified with a current value gives the
        /// first glyph in green. Unverified with no current value gives the second glyph, also
        /// green. Unverified with a current value gives the warning glyph in red. Verified with no
        /// current value gives the warning glyph in green.
        /// </summary>
        private View BuildStatusIcon(VerifyActionExecution step)
        {
            string iconText = step.IsVerified == true && !string.IsNullOrEmpty(step.CurrentValue)
                ? "\uF00C"       // Verified (good)
                : step.IsVerified != true && string.IsNullOrEmpty(step.CurrentValue)
                    ? "\uF144"
                    : "\uF071";  // Needs review (warning)

            Color color = step.IsVerified == true
                ? Colors.Green
                : !string.IsNullOrEmpty(step.CurrentValue)
                    ? Colors.Red
                    : Colors.Green;

            return new Label
            {
                Text = iconText,
                FontFamily = "FASolid",
                FontSize = 24,
                TextColor = color,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(5, 0)
            };
        }

        /// <summary>
        /// Shows nothing without a current value. The frame style is success when verified and
        /// primary otherwise, while the text style stays H6Primary in both cases.
        /// </summary>
        private View BuildOriginalValueBadge(VerifyActionExecution step)
        {
            if (string.IsNullOrEmpty(step.CurrentValue)) return new Label();
            var style = step.IsVerified == true ? Application.Current.Resources["SuccessBadge"] as Style : Application.Current.Resources["PrimaryBadge"] as Style;
            return new Frame
            {
                Style = style,
                Margin = new Thickness(5, 0),
                Content = new Label
                {
                    Text = $"Original Value: {step.CurrentValue}",
                    Style = Application.Current.Resources["H6Primary"] as Style,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                }
            };
        }

        /// <summary>
        /// Shown between the original and updated badges only when the value is not verified and an
        /// original value exists.
        /// </summary>
        private View BuildChangeIcon(VerifyActionExecution step)
        {
            if (step.IsVerified != true && !string.IsNullOrEmpty(step.CurrentValue))
            {
                return new Label
                {
                    Text = "\uF362",
                    FontFamily = "FASolid",
                    FontSize = 18,
                    TextColor = Colors.Gray,
                    VerticalOptions = LayoutOptions.Center
                };
            }

            return new Label();
        }

        /// <summary>
        /// Appears only when the value is not verified and a non-empty updated value exists; its
        /// text goes through FormatUpdatedValue.
        /// </summary>
        private View BuildUpdatedValueBadge(VerifyActionExecution step)
        {
            if (step.IsVerified != true && !string.IsNullOrEmpty(step.UpdatedValue))
            {
                return new Frame
                {
                    Style = Application.Current.Resources["SuccessBadge"] as Style,
                    Margin = new Thickness(5, 0),
                    Content = new Label
                    {
                        Text = $"Updated Value: {FormatUpdatedValue(step)}",
                        Style = Application.Current.Resources["H6Success"] as Style,
                        HorizontalOptions = LayoutOptions.Center,
                        VerticalOptions = LayoutOptions.Center
                    }
                };
            }

            return new Label(); // empty
        }

        /// <summary>
        /// Bool, number and text values are shown as stored. Dates and currency are parsed with the
        /// current culture and reformatted, falling back to the raw string when parsing fails. For
        /// example, "1234.5" as currency becomes "1,234.50" under an en-US culture, and a parsed
        /// date prints as full month name, day without a leading zero, then four-digit year.
        /// </summary>
        private string FormatUpdatedValue(VerifyActionExecution step)
        {
            return step.DataType switch
            {
                AnchorTypeEnum.Bool or AnchorTypeEnum.Number or AnchorTypeEnum.Text => step.UpdatedValue,
                AnchorTypeEnum.Date => DateTime.TryParse(step.UpdatedValue, out var date) ? date.ToString("MMMM d, yyyy") : step.UpdatedValue,
                AnchorTypeEnum.Currency => double.TryParse(step.UpdatedValue, out var amt) ? amt.ToString("N2") : step.UpdatedValue,
                _ => step.UpdatedValue
            };
        }

        /// <summary>
        /// Shows a warning badge with "?" when IsUnknown is set, otherwise an empty label.
        /// </summary>
        private View BuildUnknownBadge(VerifyActionExecution step)
        {
            if (step.IsUnknown)
            {
                return new Frame
                {
                    Style = Application.Current.Resources["WarningBadge"] as Style,
                    Margin = new Thickness(5, 0),
                    Content = new Label
                    {
                        Text = "?",
                        Style = Application.Current.Resources["H6Warning"] as Style,
                        HorizontalOptions = LayoutOptions.Center,
                        VerticalOptions = LayoutOptions.Center
                    }
                };
            }

            return new Label();
        }

        /// <summary>
        /// Uses the same warning style as the unknown badge but with "!", driven by NotApplicable.
        /// Both badges can show at once.
        /// </summary>
        private View BuildNotApplicableBadge(VerifyActionExecution step)
        {
            if (step.NotApplicable)
            {
                return new Frame
                {
                    Style = Application.Current.Resources["WarningBadge"] as Style,
                    Margin = new Thickness(5, 0),
                    Content = new Label
                    {
                        Text = "!",
                        Style = Application.Current.Resources["H6Warning"] as Style,
                        HorizontalOptions = LayoutOptions.Center,
                        VerticalOptions = LayoutOptions.Center
                    }
                };
            }

            return new Label();
        }

        /// <summary>
        /// The heading glyph and its text share one label in the FASolid family. An exact
        /// DateChanged wins over the approximation. When the approximation is an empty string and
        /// there is no exact date, only the heading appears.
        /// </summary>
        private View BuildDateChangedView(VerifyActionExecution step)
        {
            var dateStack = new HorizontalStackLayout
            {
                Margin = new Thickness(5, 0),
                Spacing = 5
            };

            dateStack.Children.Add(new Label
            {
                Text = "\uF073 Effective Date of Change:",
                FontFamily = "FASolid",
                FontSize = 14,
                TextColor = Colors.Gray,
                VerticalOptions = LayoutOptions.Center
            });

            if (step.DateChanged is not null)
            {
                dateStack.Children.Add(new Label
                {
                    Text = $"{step.DateChanged:MMMM d, yyyy}",
                    Style = Application.Current.Resources["H6"] as Style,
                    VerticalOptions = LayoutOptions.Center
                });
            }
            else if (!string.IsNullOrEmpty(step.ApproximatedDateChanged))
            {
                dateStack.Children.Add(new Label
                {
                    Text = $"(Approximately) {step.ApproximatedDateChanged}",
                    Style = Application.Current.Resources["H6"] as Style,
                    FontAttributes = FontAttributes.Italic,
                    VerticalOptions = LayoutOptions.Center
                });
            }

            return dateStack;
        }

        /// <summary>
        /// The answer is nullable: true adds a success badge with YesText, false adds a warning
        /// badge with NoText, and null leaves just the question.
        /// </summary>
        private View BuildCheckStep(CheckActionExecution step)
        {
            var stack = new VerticalStackLayout()
            {
                Margin = new Thickness(0, 10, 0, 0)
            };

            var questionLabel = new Label
            {
                Text = step.Question,
                Style = Application.Current.Resources["h6"] as Style,
                LineBreakMode = LineBreakMode.WordWrap
            };

            stack.Children.Add(questionLabel);

            if(step.Answer == true)
            {
                stack.Children.Add(new Frame
                {
                    Style = Application.Current.Resources["SuccessBadge"] as Style,
                    Margin = new Thickness(0, 5),
                    Content = new Label
                    {
                        Text = step.YesText,
                        Style = Application.Current.Resources["H6Success"] as Style,
                        HorizontalOptions = LayoutOptions.Center,
                        VerticalOptions = LayoutOptions.Center
                    }
                });
            }
            else if(step.Answer == false)
            {
                stack.Children.Add(new Frame
                {
                    Style = Application.Current.Resources["WarningBadge"] as Style,
                    Margin = new Thickness(0, 5),
                    Content = new Label
                    {
                        Text = step.NoText,
                        Style = Application.Current.Resources["H6Warning"] as Style,
                        HorizontalOptions = LayoutOptions.Center,
                        VerticalOptions = LayoutOptions.Center
                    }
                });
            }

            return stack;
        }

        /// <summary>
        /// The map starts hidden and centered at 0,0. It becomes visible only when both coordinate
        /// strings are non-empty. A string that is not a number makes Double.Parse throw a
        /// FormatException.
        /// </summary>
        View BuildAssignTagStep(Inventory.Tasking.Engine.Execution.Actions.AssignTag.AssignTagExecution step)
        {
            var map = new Map(MapSpan.FromCenterAndRadius(new Location(0, 0), Distance.FromKilometers(1)))
            {
                IsShowingUser = true
            };

            map.IsVisible = false;
            map.HeightRequest = 200;
            map.Margin = new Thickness(5);
            map.MapType = MapType.Hybrid;

            if (!string.IsNullOrEmpty(step.Latitude) && !string.IsNullOrEmpty(step.Longitude))
            {
                // The coordinates are stored with a dot, whatever the phone's culture. The pin's
                // address shows the stored strings, not the parsed numbers.
                var targetLocation = new Location(Double.Parse(step.Latitude, CultureInfo.InvariantCulture), Double.Parse(step.Longitude, CultureInfo.InvariantCulture));

                var locationPin = new Pin()
                {
                    Label = "Target Location",
                    Address = $"Lat: {step.Latitude}, Lon: {step.Longitude}",
                    Location = targetLocation,
                };

                map.Pins.Add(locationPin);

                // Recenters from the constructor's placeholder span onto the pin, keeping the same
                // 1 km radius.
                map.MoveToRegion(MapSpan.FromCenterAndRadius(targetLocation, Distance.FromKilometers(1)));
                map.IsVisible = true;
            }

            return map;
        }

        /// <summary>
        /// Uses the same layout, pin and visibility rules as BuildAssignTagStep, reading the
        /// coordinates from the geolocate execution instead.
        /// </summary>
        View BuildGeolocateStep(Inventory.Tasking.Engine.Execution.Actions.Geolocate.GeolocateActionExecution step)
        {
            var map = new Map(MapSpan.FromCenterAndRadius(new Location(0, 0), Distance.FromKilometers(1)))
            {
                IsShowingUser = true
            };

            map.IsVisible = false;
            map.HeightRequest = 200;
            map.Margin = new Thickness(5);
            map.MapType = MapType.Hybrid;

            if (!string.IsNullOrEmpty(step.Latitude) && !string.IsNullOrEmpty(step.Longitude))
            {
                // Parsed with the invariant culture, as in the assign-tag map, so "45.5" reads as
                // 45.5 whatever the device's culture.
                var targetLocation = new Location(Double.Parse(step.Latitude, CultureInfo.InvariantCulture), Double.Parse(step.Longitude, CultureInfo.InvariantCulture));

                var locationPin = new Pin()
                {
                    Label = "Target Location",
                    Address = $"Lat: {step.Latitude}, Lon: {step.Longitude}",
                    Location = targetLocation,
                };

                map.Pins.Add(locationPin);

                map.MoveToRegion(MapSpan.FromCenterAndRadius(targetLocation, Distance.FromKilometers(1)));
                map.IsVisible = true;
            }

            return map;
        }
    }
}
