/*
 * Checks Printer and PrinterGroup without a running server: the installed printers come from the
 * printer folders, and each group keeps an order that decides which printer is offered next.
 */
using System;
using Xunit;
using GalvoZa.PccPlus.Core;

namespace GalvoZa.PccPlus.Tests
{
	public class PrinterTests : IDisposable
	{
		private TestService m_service = new TestService();

		public void Dispose()
		{
			m_service.Dispose();
		}

		[Fact]
		public void InstalledPrintersListsThePrinterFolders()
		{
			m_service.AddPrinter("front");
			m_service.AddPrinter("back");
			string[] names = Array.ConvertAll(Printer.InstalledPrinters().ToArray(), aPrinter => ((Printer) aPrinter).Name());
			Array.Sort(names);
			Assert.Equal(new string[] { "back", "front" }, names);
		}

		[Fact]
		public void APrinterMovesOnePlaceAndTheNextAvailableComesAfterTheLastUsed()
		{
			Printer a = new Printer("a");
			Printer b = new Printer("b");
			Printer c = new Printer("c");
			PrinterGroup group = m_service.AddGroup("1", "a", "b", "c");

			// Each call moves a printer one place: a,b,c becomes a,c,b, then c,a,b; moving the
			// last down or the first up changes nothing.
			group.IncreasePriority(c);
			Assert.Equal(new object[] { a, c, b }, group.Printers().ToArray());
			group.DecreasePriority(a);
			Assert.Equal(new object[] { c, a, b }, group.Printers().ToArray());
			group.DecreasePriority(b);
			group.IncreasePriority(c);
			Assert.Equal(new object[] { c, a, b }, group.Printers().ToArray());

			// null gives the first in order, c; after a comes b; after the last, b, there is none.
			Assert.Equal(c, group.GetAvailablePrinter(null));
			Assert.Equal(b, group.GetAvailablePrinter(a));
			Assert.Null(group.GetAvailablePrinter(b));
		}
	}
}
