using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

// Общие сведения об этой сборке предоставляются следующим набором
// набора атрибутов. Измените значения этих атрибутов для изменения сведений,
// связанных со сборкой.
[assembly: AssemblyTitle("SPApps.Common.ServerUtilities")]
[assembly: AssemblyDescription("")]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyCompany("Zenririx")]
[assembly: AssemblyProduct("SPApps.Common.ServerUtilities")]
[assembly: AssemblyCopyright("©Zenririx.  All rights reserved.")]
[assembly: AssemblyTrademark("")]
[assembly: AssemblyCulture("")]

// Параметр ComVisible = false делает типы в этой сборке невидимыми
// для COM-компонентов. Если взобраться к использованию типа в этой сборке
// из COM, задайте атрибут ComVisible = true для этого типа.
[assembly: ComVisible(false)]

// Следующий GUID предназначен для идентификатора typelib, если этот проект будет видимым для COM
[assembly: Guid("efde8ab9-1d2b-4a3d-9fc8-06fc79fab987")]

// Сведения о версии сборки состоят из следующих четырех значений:
//
//      Основной номер версии
//      Дополнительный номер версии
//      Номер сборки
//      Номер редакции
//
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyFileVersion("1.0.0.0")]
