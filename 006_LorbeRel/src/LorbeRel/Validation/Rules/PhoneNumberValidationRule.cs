/*
 * Validates a bound field's text according to the channel type held in Wrapper. Validate first
 * resolves the text: a plain string is used directly, while a binding expression is re-bound onto
 * the attached SourceValue property of its target to read the source value, with gettingValue and
 * isValueReceived coordinating any re-entrant call. Channel type "6" requires a listed prefix
 * followed by 11 or 12 characters, "9" requires a pattern match, and any other type is valid.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;


namespace TordeNia.Widget.ValidationRules
{
	public class PhoneNumberValidationRule : ValidationRule
	{
		#region DependencyProperties
		/// <summary>
		/// Temporary slot on the binding target that holds the source value only while Validate
		/// reads it; it is cleared afterwards.
		/// </summary>
		public static readonly DependencyProperty SourceValueProperty = DependencyProperty.RegisterAttached("SourceValue",
			typeof(object), typeof(PhoneNumberValidationRule), new UIPropertyMetadata(null));

		public Wrapper Wrapper { get; set; }
		#endregion

		private List<PhoneNumberPrefix> PhoneNumberPrefixes = new List<PhoneNumberPrefix>();
		private string emailRegEx = "^(|[a-zA-Z0-9_.+-]+@[a-zA-Z0-9-]+\\.[a-zA-Z0-9-.]+)$";

		/// <summary>
		/// True while Validate re-binds SourceValue, so a nested call into this rule returns at
		/// once and sets isValueReceived.
		/// </summary>
		private bool gettingValue;
		private bool isValueReceived;

		public PhoneNumberValidationRule()
		{
		}

		public override ValidationResult Validate(object value, CultureInfo cultureInfo)
		{
			// The list is filled on the first call only, since later calls find it non-empty.
			if (PhoneNumberPrefixes.Count == 0)
			{
				PhoneNumberPrefixes.Add(new PhoneNumberPrefix { Prefix = "+94" });
				PhoneNumberPrefixes.Add(new PhoneNumberPrefix { Prefix = "+44" });
				PhoneNumberPrefixes.Add(new PhoneNumberPrefix { Prefix = "+41" });
				PhoneNumberPrefixes.Add(new PhoneNumberPrefix { Prefix = "+36" });
				PhoneNumberPrefixes.Add(new PhoneNumberPrefix { Prefix = "+34" });
				PhoneNumberPrefixes.Add(new PhoneNumberPrefix { Prefix = "+33" });
				PhoneNumberPrefixes.Add(new PhoneNumberPrefix { Prefix = "+32" });
				PhoneNumberPrefixes.Add(new PhoneNumberPrefix { Prefix = "+1" });
				PhoneNumberPrefixes.Add(new PhoneNumberPrefix { Prefix = "+352" });
				PhoneNumberPrefixes.Add(new PhoneNumberPrefix { Prefix = "+351" });
				PhoneNumberPrefixes.Add(new PhoneNumberPrefix { Prefix = "+49" });
				PhoneNumberPrefixes.Add(new PhoneNumberPrefix { Prefix = "+45" });
			}


			//Need to get a reference to the actual value, nobody on the internet knows how to get the reference
			//so this is kinda a dirty hack..
			if (gettingValue)
			{
				isValueReceived = true;
				return ValidationResult.ValidResult;
			}
			string val = value as string;
			bool valid = false;

			if (val == null && value != null)
			{
				BindingExpressionBase expression = value as BindingExpressionBase;

				if (expression != null)
				{
					gettingValue = true;
					isValueReceived = false;

					DependencyObject doValue = expression.Target;
					// If setting the binding re-enters Validate, the early return above sets
					// isValueReceived; otherwise UpdateTarget below pushes the source value in.
					BindingExpressionBase bindingExp = BindingOperations.SetBinding(doValue, SourceValueProperty, expression.ParentBindingBase);

					if (!isValueReceived)
					{
						bindingExp.UpdateTarget();
					}
					val = doValue.GetValue(SourceValueProperty)?.ToString();
					doValue.ClearValue(SourceValueProperty);
					gettingValue = false;

				}
				else
					return new ValidationResult(false, "The content of this field is invalid.");
			}
			// A null or unmatched channel type skips every check, so the value is valid.
			string channelType = Wrapper.ChannelType?.Trim();

			switch (channelType)
			{
				case "6":

					if (!string.IsNullOrEmpty(val))
					{
						foreach (var phoneNumberPrefix in PhoneNumberPrefixes)
						{
							if (val.Replace(" ", "").StartsWith(phoneNumberPrefix.Prefix))
							{
								// Spaces are removed before measuring: "+44 12345678901" becomes
								// "+4412345678901", which is 14 characters; minus the 3-character
								// prefix that gives 11, so it passes.
								if (val.Replace(" ", "").Length - phoneNumberPrefix.PrefixLength == 11 || val.Replace(" ", "").Length - phoneNumberPrefix.PrefixLength == 12)
								{
									valid = true;
								}
							}
						}
					}
					if (!valid)
					{
						return new ValidationResult(false, "The content of this field is invalid.");
					}
					break;
				case "9":
					// A null value passes, an empty one fails, and any other text must match
					// emailRegEx once trimmed.
					if (val != null)
					{
						if (val.Length == 0)
						{
							return new ValidationResult(false, "The content of this field is invalid.");
						}
						Regex r = new Regex(emailRegEx);

						if (!r.IsMatch(val.Trim()))
							return new ValidationResult(false, "The content of this field is invalid.");
					}
					break;
			}
			return ValidationResult.ValidResult;
		}

		private class PhoneNumberPrefix
		{
			public string Prefix { get; set; }
			public int PrefixLength { get { return Prefix.Length; } }
		}
	}
}
