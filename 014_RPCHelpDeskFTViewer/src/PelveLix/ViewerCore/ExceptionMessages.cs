/*
 * Supplies the exception texts for the drag-select grid: fixed constant messages, plus helpers
 * that build a message from a type's full name or from an enum value.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace ObbeZa
{
    internal static class ExceptionMessages
    {
        internal const string CanContenScrollIsFalse =
              "The property ScrollViewer.CanContentScroll must be configured to TRUE to support item based scrolling. " +
              "Pixel based scrolling is currently not supported";
        internal const string MissingSwitchCase =
           "The property ScrollViewer.CanContentScroll must be configured to TRUE to support item based scrolling. " +
           "Pixel based scrolling is currently not supported";
        /// <summary>
        /// Uses FullName, so typeof(ScrollViewer) yields System.Windows.Controls.ScrollViewer; a
        /// null elementType throws NullReferenceException here instead.
        /// </summary>
        internal static string GetTemplatePartNotFoundMessage(Type elementType)
            => $"No {elementType.FullName} found in t " +
               $"he visual child tree.";

        /// <summary>
        /// The value's runtime enum type plus its name, e.g. DragSelectDirection.Undefined, gives
        /// the full type name followed by ".Undefined".
        /// </summary>
        internal static string GetMissingSwitchCaseMessage(Enum value)
                => $"The enum value {value.GetType().FullName}.{value} is not handled in switch statement.";
    }
}
