/*
 * Adds a read-only IsOpen dependency property to a ContentPresenter so that bindings and triggers
 * can read it, while only code inside this assembly can set it through the internal setter.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Zenbera.Views {
	internal class ContentPresenterWithIsOpen : ContentPresenter {

		public static readonly DependencyPropertyKey isOpenPropertyKey =
			DependencyProperty.RegisterReadOnly(
				"IsOpen",
				typeof(Boolean),
				typeof(ContentPresenterWithIsOpen),
				new FrameworkPropertyMetadata(false)
			);

		public static readonly DependencyProperty isOpenProperty = isOpenPropertyKey.DependencyProperty;

		public Boolean IsOpen {
			get { return (Boolean)GetValue(isOpenProperty); }
			internal set { SetValue(isOpenPropertyKey, value); }
		}
	}
}
