/*
 * Chooses a contact translator by translation type; the standard type is built from the given
 * manager provider, the Apple type ignores the provider and uses a default translator.
 */
namespace LanvaNo.Controls.Contacts
{
    using System;
    using LanvaNo.Types.Contacts;

    internal static class ContactTranslation
    {
        #region Methods

        public static ContactTranslator CreateTranslator(ContactTranslationType translationType, IManagerProvider factory)
        {
            switch (translationType)
            {
                case ContactTranslationType.Standard:
                    return ContactTranslatorBuilder.Build(factory);
                case ContactTranslationType.FromApple:
                    return DefaultContactTranslator.Create();
                default:
                    // Any other value, including an undefined cast enum value, throws instead of
                    // returning null.
                    throw new InvalidOperationException();
            }
        }
        #endregion
    }
}
