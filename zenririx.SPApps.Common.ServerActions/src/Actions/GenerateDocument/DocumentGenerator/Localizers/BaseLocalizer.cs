/*
 * Base for localizers that format a stored TValue into a string for a given culture; subclasses
 * implement Localize using the protected Value and Culture.
 */
using System.Globalization;

namespace zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator.Localizers
{
    public abstract class BaseLocalizer<TValue>: ILocalizer
    {
        protected TValue Value;
        private readonly CultureInfo culture;

        protected CultureInfo Culture => this.culture;
        public abstract string Localize();

        public BaseLocalizer(TValue value, CultureInfo culture)
        {
            this.culture = culture;
            this.Value = value;
        }
    }
}
