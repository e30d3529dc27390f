/*
 * Stand-in for the WPF UI package (not served here). Maps its XAML namespace to the stand-in
 * controls so that `xmlns:ui="http://schemas.lepo.co/wpfui/2022/xaml"` resolves.
 */
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.lepo.co/wpfui/2022/xaml", "Wpf.Ui.Controls")]
[assembly: XmlnsPrefix("http://schemas.lepo.co/wpfui/2022/xaml", "ui")]
