/*
 * Lets the user enter a custom reminder as a number plus a unit, and reports it as a trigger
 * string. The constructor fixes the mode: all-day reminders offer day and week units, and timed
 * ones offer minute, hour and day units. Editing the number rebuilds the unit list in singular or
 * plural form and refreshes the "before" summary text. Save maps the chosen unit index to a unit
 * code, passes it with the number to Utils.GetTriggerValue and raises OnSave; Cancel raises
 * OnCancel.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using gartaVia.Util;

namespace gartaVia.Views
{
    public partial class CustomReminderControl
	{
		public event EventHandler OnCancel;
		public event EventHandler<string> OnSave;
		/// <summary>
		/// Set once in the constructor; it selects both the unit lists and the index-to-code
		/// mapping used by the Save handler.
		/// </summary>
		readonly bool _isAllDay;


        public CustomReminderControl(bool isAllDay)
		{
			InitializeComponent();
			_isAllDay = isAllDay;
			AddCustomItemInchooseRemindPopupComboBox();
		}

		void AddCustomItemInchooseRemindPopupComboBox()
		{
			CustomChooseRemindPopupComboBox.Items.Clear();
			if (_isAllDay)
			{
				// The default text is set before SelectedIndex, so a text-change handler running
				// at this point sees no selected unit and skips; selecting index 0 afterwards is
				// what refreshes the summary.
				CustomChooseRemindPopupTextBox.Text = "1";
				AddComboxItem("Public_Day");
				AddComboxItem("Public_Week");
			}
			else
			{
				CustomChooseRemindPopupTextBox.Text = "15";
				AddComboxItem("Public_Minutes");
				AddComboxItem("Public_Hours");
				AddComboxItem("Public_Days");
			}

			CustomChooseRemindPopupComboBox.SelectedIndex = 0;
		}

		void UpdateComboxItems(int count)
		{
			// Restoring the saved index works because, within each mode, the singular and plural
			// lists have the same length and order. For example, a timed index 1 stays on hours
			// when the count goes from 1 to 2.
			var index = CustomChooseRemindPopupComboBox.SelectedIndex;
			CustomChooseRemindPopupComboBox.Items.Clear();
			if (_isAllDay)
			{
				if (count == 1)
				{
					AddComboxItem("Public_Day");
					AddComboxItem("Public_Week");
				}
				else
				{
					AddComboxItem("Public_Days");
					AddComboxItem("Public_Weeks");
				}
			}
			else
			{
				if (count == 1)
				{
					AddComboxItem("Public_Minute");
					AddComboxItem("Public_Hour");
					AddComboxItem("Public_Day");
				}
				else
				{
					AddComboxItem("Public_Minutes");
					AddComboxItem("Public_Hours");
					AddComboxItem("Public_Days");
				}
			}

			CustomChooseRemindPopupComboBox.SelectedIndex = index;
		}

		void AddComboxItem(string textId)
		{
			CustomChooseRemindPopupComboBox.Items.Add(new ComboBoxItem { Content = Utils.GetString(textId) });
		}

		void customChooseRemindPopupTextBox_TextChanged(object sender, TextChangedEventArgs e)
		{
			if (CustomChooseRemindPopupComboBox?.SelectedItem != null)
			{
				try
				{
					var num = int.Parse(CustomChooseRemindPopupTextBox.Text);
					UpdateComboxItems(num);
					UpdateCustomChooseRemindPopupTextBlock();
				}
				catch (Exception)
				{
					// Non-numeric input is replaced with "1", which changes the text again, so
					// this handler then runs with a valid value.
					CustomChooseRemindPopupTextBox.Text = "1";
				}
			}
		}

		void customChooseRemindPopupComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (CustomChooseRemindPopupComboBox?.SelectedItem != null)
			{
				try
				{
					int.Parse(CustomChooseRemindPopupTextBox.Text);
					UpdateCustomChooseRemindPopupTextBlock();
				}
				catch (Exception)
				{
					CustomChooseRemindPopupTextBox.Text = "1";
				}
			}
		}

		void UpdateCustomChooseRemindPopupTextBlock()
		{
			CustomChooseRemindPopupTextBlock.Text = string.Format(Utils.GetString("Reminder_Before"),
				CustomChooseRemindPopupTextBox.Text, ((ComboBoxItem)CustomChooseRemindPopupComboBox.SelectedItem).Content);
		}

		void customChooseRemindPopupCancelButton_Click(object sender, RoutedEventArgs e)
		{
			OnCancel?.Invoke(this, null);
		}

		void customChooseRemindPopupSaveButton_Click(object sender, RoutedEventArgs e)
		{
			var triggerValue = string.Empty;
			var inputValue = int.Parse(CustomChooseRemindPopupTextBox.Text);
			if (_isAllDay)
			{
				switch (CustomChooseRemindPopupComboBox.SelectedIndex)
				{
					case 0:
						triggerValue = Utils.GetTriggerValue(inputValue, "D");
						break;
					case 1:
						triggerValue = Utils.GetTriggerValue(inputValue, "W");
						break;
				}
			}
			else
			{
				switch (CustomChooseRemindPopupComboBox.SelectedIndex)
				{
					case 0:
						triggerValue = Utils.GetTriggerValue(inputValue, "M");
						break;
					case 1:
						triggerValue = Utils.GetTriggerValue(inputValue, "H");
						break;
					case 2:
						triggerValue = Utils.GetTriggerValue(inputValue, "D");
						break;
				}
			}

			OnSave?.Invoke(this, triggerValue);
		}
	}
}
