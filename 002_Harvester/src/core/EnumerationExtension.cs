#pragma warning disable 1587

using System;
using System.Linq;
using System.ComponentModel;
using System.Windows.Markup;
using Harvester.CoreLocalization;

namespace Harvester.core
{
    /// <summary>
    /// estensione per l'enumerazione dei valori di un oggetto
    /// </summary>
    public class EnumerationExtension : MarkupExtension
    {
        private Type _enumType;

        /// <summary>
        /// contiene un nome e descrizione di un valore enumerato
        /// </summary>
        public class EnumerationMember
        {
            /// <summary>
            /// Gets or sets the description.
            /// </summary>
            /// <value>The description.</value>
            public string Description { get; set; }
            /// <summary>
            /// Gets or sets the value.
            /// </summary>
            /// <value>The value.</value>

            public object Value { get; set; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EnumerationExtension"/> class.
        /// </summary>
        /// <param name="enumType">Enum type.</param>
        /// <exception cref="ArgumentNullException">Enum type cannot be null.</exception>
        public EnumerationExtension(Type enumType) {
            // Rejected here because EnumType is also read by ProvideValue and GetDescription.
            if (enumType == null)
                throw new ArgumentNullException("enumType");
            EnumType = enumType;
        }

        /// <summary>
        /// Gets or sets the type of the enum.
        /// </summary>
        /// <value>The type of the enum.</value>
        /// <exception cref="ArgumentException">Type must be an Enum.</exception>
        public Type EnumType
        {
            get { return _enumType; }
            private set
            {
                // Assigning the same type again skips the validation.
                if (_enumType == value)
                    return;

                // Validation looks through Nullable<T>, so an enum? passes the check; its enum is
                // stored, which GetValues and GetField take.
                var enumType = Nullable.GetUnderlyingType(value) ?? value;

                if (enumType.IsEnum == false)
                    throw new ArgumentException("Type must be an Enum.");

                _enumType = enumType;
            }
        }

        /// <summary>
        /// When implemented in a derived class, returns an object that is set as the value of the target property for this markup extension.
        /// </summary>
        /// <returns>
        /// The object value to set on the property where the extension is applied. 
        /// </returns>
        /// <param name="serviceProvider">Service provider helper that can provide services for the markup extension.</param>
        public override object ProvideValue(IServiceProvider serviceProvider) {
            // Enum.GetValues returns the values sorted by their underlying value, not by
            // declaration order.
            var enumValues = Enum.GetValues(EnumType);

            // An array of EnumerationMember, for use as an ItemsSource: Value holds the enum value
            // and Description the display text.
            return
                (from object enumValue in enumValues
                 select new EnumerationMember {
                     Value = enumValue,
                     Description = GetDescription(enumValue)
                 }).ToArray();
        }

	/// <summary>
	/// Gets the description stored in the MemberDescription Attribute.
	/// </summary>
	/// <param name="enumValue">An enumeration value.</param>
	/// <returns>If the attribute Property Description is set, the Description stored in the attribute. 
	/// Otherwise the value converted to a string</returns>
            public string GetDescription(object enumValue)
        {
            // Finds the named field of the value; only the first DescriptionAttribute declared
            // directly on it is used.
            var descriptionAttribute = EnumType
                .GetField(enumValue.ToString())
                .GetCustomAttributes(typeof(DescriptionAttribute), false)
                .FirstOrDefault() as DescriptionAttribute;

            // The attribute text is a localization key; values without the attribute show their
            // raw name, untranslated.
            return descriptionAttribute != null
                ? LocalizationCore.GetLocString(descriptionAttribute.Description)
                : enumValue.ToString();
        }
    }
}
