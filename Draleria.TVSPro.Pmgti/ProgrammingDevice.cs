using System;
using System.Runtime.InteropServices;
using Draleria.TVSPro.Lib;
using Draleria.TVSPro.Pmgti.IRP;
using Draleria.TVSPro.Pmgti.Rfid;
using log4net;

namespace Draleria.TVSPro.Pmgti
{
	/// <summary>
	/// Richtet sich weitestgehend nach der PmgtiProDll.h C/C++- Headerdatei
	/// </summary>
	public static class ProgrammingDevice
	{
		#region DLL-Importe

		/// <summary>
		/// Lesen virtueller Schnittstellen
		/// </summary>
		/// <returns></returns>
		[DllImport("DRALERIA_PMG1.dll")]
		private static extern IntPtr PmgtiVirtRead();

		/// <summary>
		/// Löschen virtueller Schnittstellen
		/// </summary>
		/// <returns></returns>
		[DllImport("DRALERIA_PMG1.dll")]
		private static extern bool PmgtiVirtDelete();

		/// <summary>
		/// Lesen einmaliger Daten
		/// </summary>
		/// <returns>Statusstruktur inkl. _IRPMgtiStatus</returns>
		[DllImport("DRALERIA_PMG1.dll")]
		private static extern Receiver PmgtiMemReadEinmal();

		/// <summary>
		/// Schreiben einmaliger Daten
		/// </summary>
		/// <param name="receiver">Empfängerdaten (im Speicher)</param>
		/// <returns>Returns Fehlernummer 0 wenn ok</returns>
		[DllImport("DRALERIA_PMG1.dll")]
		private static extern uint PmgtiMemWriteEinmal(Receiver receiver);

		/// <summary>
		/// Prüfen Password
		/// </summary>
		/// <returns>Fehler</returns>
		[DllImport("DRALERIA_PMG1.dll")]
		private static extern bool PmgtiMemChkPass(Password password);

		/// <summary>
		/// Passwort ändern
		/// </summary>
		/// <param name="password">neues Passwort</param>
		/// <returns>Fehler</returns>
		[DllImport("DRALERIA_PMG1.dll")]
		private static extern bool PmgtiMemSetPass(Password password);

		/// <summary>
		/// Lesen Relais
		/// </summary>
		/// <param name="relais">Welches Relais soll gelesen werden (0, 1, 2 oder 3)</param>
		/// <returns>Relaisdaten</returns>
		[DllImport("DRALERIA_PMG1.dll")]
		private static extern IRP.Relais PmgtiMemReadRelais(byte relais);

		/// <summary>
		/// Schreiben Relais
		/// </summary>
		/// <param name="relais">Welches Replais soll geschrieben werden (0, 1, 2 oder 3)</param>
		/// <param name="relaisdaten">Relaisdatenstruktur</param>
		/// <returns>Fehlernummer 0 wenn OK</returns>
		[DllImport("DRALERIA_PMG1.dll")]
		private static extern uint PmgtiMemWriteRelais(byte relais, IRP.Relais relaisdaten);

		/// <summary>
		/// Lesen Senderdaten (64 Stück am Stück)
		/// </summary>
		/// <param name="senderNr64">ab welchmem Sender lesen (0, 64, 128,...)</param>
		/// <returns>Pointer auf Pmgti64SenderEm000Struct (64 Senderdaten am Stück)</returns>
		[DllImport("DRALERIA_PMG1.dll")]
		private static extern IntPtr PmgtiMemReadSender64(uint senderNr64);

		/// <summary>
		/// Schreiben Senderdaten (64 Stück am Stück)
		/// </summary>
		/// <param name="senderNr64">ab welchmem Sender schreiben (0, 64, 128,...)</param>
		/// <param name="empsen64">Pointer auf Pmgti64SenderEm000Struct (64 Senderdaten am Stück)</param>
		/// <returns>Fehlernummer 0wenn OK</returns>
		[DllImport("DRALERIA_PMG1.dll")]
		private static extern uint PmgtiMemWriteSender64(uint senderNr64, IntPtr empsen64);

		/// <summary>
		/// Lesen Senderdaten (einzeln)
		/// </summary>
		/// <param name="SenderNr">welcher Sender (0...1999)</param>
		/// <returns>Senderdatenstruktur</returns>
		[DllImport("DRALERIA_PMG1.dll")]
		private static extern ReceiverTransmitter PmgtiMemReadSender(uint SenderNr);

		/// <summary>
		/// Schreiben Senderdaten (einzeln)
		/// </summary>
		/// <param name="SenderNr">welcher Sender (0...1999)</param>
		/// <param name="empSen">Senderdaten fürs Ziel</param>
		/// <returns>Fehlernr.</returns>
		[DllImport("DRALERIA_PMG1.dll")]
		private static extern uint PmgtiMemWriteSender(uint SenderNr, ReceiverTransmitter empSen);

		/// <summary>
		/// Löschen kompletter Speicher (alle Daten)
		/// </summary>
		/// <returns>Fehlernummer 0 wenn OK</returns>
		[DllImport("DRALERIA_PMG1.dll")]
		private static extern uint PmgtiMemClear();

		/// <summary>
		/// Speicher wieder freigeben (nach einer neuen Konfiguration wird er wieder allocated!)
		/// </summary>
		/// <returns>Fehlernr. 0 wenn OK</returns>
		[DllImport("DRALERIA_PMG1.dll")]
		private static extern uint PmgtiMemFree();

		/// <summary>
		/// Lesen einmaliger Daten
		/// </summary>
		/// <returns>Statusstruktur inkl. _IRPMgtiStatus</returns>
		[DllImport("DRALERIA_PMG1.dll")]
		private static extern Reader PmgtiRfidMemReadEinmal();

		/// <summary>
		/// Schreiben einmaliger Daten
		/// </summary>
		/// <param name="reader">Empfängerdaten (im Speicher)</param>
		/// <returns>Returns Fehlernummer 0 wenn ok</returns>
		[DllImport("DRALERIA_PMG1.dll")]
		private static extern uint PmgtiRfidMemWriteEinmal(Reader reader);

		/// <summary>
		/// Prüfen Password
		/// </summary>
		/// <returns>Fehler</returns>
		[DllImport("DRALERIA_PMG1.dll")]
		private static extern bool PmgtiRfidMemChkPass(Password password);

		/// <summary>
		/// Passwort ändern
		/// </summary>
		/// <param name="password">neues Passwort</param>
		/// <returns>Fehler</returns>
		[DllImport("DRALERIA_PMG1.dll")]
		private static extern bool PmgtiRfidMemSetPass(Password password);

		/// <summary>
		/// Lesen Relais
		/// </summary>
		/// <param name="relais">Welches Relais soll gelesen werden (0, 1, 2 oder 3)</param>
		/// <returns>Relaisdaten</returns>
		[DllImport("DRALERIA_PMG1.dll")]
		private static extern Rfid.Relais PmgtiRfidMemReadRelais(byte relais);

		/// <summary>
		/// Schreiben Relais
		/// </summary>
		/// <param name="relais">Welches Replais soll geschrieben werden (0, 1, 2 oder 3)</param>
		/// <param name="relaisdaten">Relaisdatenstruktur</param>
		/// <returns>Fehlernummer 0 wenn OK</returns>
		[DllImport("DRALERIA_PMG1.dll")]
		private static extern uint PmgtiRfidMemWriteRelais(byte relais, Rfid.Relais relaisdaten);

		/// <summary>
		/// Lesen Senderdaten (64 Stück am Stück)
		/// </summary>
		/// <param name="senderNr64">ab welchmem Sender lesen (0, 64, 128,...)</param>
		/// <returns>Pointer auf Pmgti64SenderEm000Struct (64 Senderdaten am Stück)</returns>
		[DllImport("DRALERIA_PMG1.dll")]
		private static extern IntPtr PmgtiRfidMemReadTag64(uint senderNr64);

		/// <summary>
		/// Schreiben Senderdaten (64 Stück am Stück)
		/// </summary>
		/// <param name="senderNr64">ab welchmem Sender schreiben (0, 64, 128,...)</param>
		/// <param name="empsen64">Pointer auf Pmgti64SenderEm000Struct (64 Senderdaten am Stück)</param>
		/// <returns>Fehlernummer 0wenn OK</returns>
		[DllImport("DRALERIA_PMG1.dll")]
		private static extern uint PmgtiRfidMemWriteTag64(uint senderNr64, IntPtr empsen64);

		/// <summary>
		/// Löschen kompletter Speicher (alle Daten)
		/// </summary>
		/// <returns>Fehlernummer 0 wenn OK</returns>
		[DllImport("DRALERIA_PMG1.dll")]
		private static extern uint PmgtiRfidMemClear();

		/// <summary>
		/// Speicher wieder freigeben (nach einer neuen Konfiguration wird er wieder allocated!)
		/// </summary>
		/// <returns>Fehlernr. 0 wenn OK</returns>
		[DllImport("DRALERIA_PMG1.dll")]
		private static extern uint PmgtiRfidMemFree();

		/// <summary>
		/// Öffnet das Programmierinterface
		/// </summary>
		/// <param name="systemProgDevice">welches Systemgerät (Programmiereinheit) verwendet werden soll (0,1,2...), 0xFFFFFFFF: alle prüfen, ob eine vorhanden ist</param>
		/// <param name="systemRadio">welches Systemgerät (Funktaste) verwendet werden soll (0,1,2...), 0xFFFFFFFF: alle prüfen, ob eine vorhanden ist</param>
		/// <param name="systemRfid">welches Systemgerät (RFID) verwendet werden soll (0,1,2...), 0xFFFFFFFF: alle prüfen, ob eine vorhanden ist</param>
		/// <param name="loggingEnabled">pmgti.log - Datei muss im Programmverzeichnis vorhanden sein! Wenn nicht, kommt N%Fehler - anstatt anhalten</param>
		/// <returns>true wenn ok</returns>
		[DllImport("DRALERIA_PMG1.dll")]
		private static extern bool PmgtiOpen(uint systemProgDevice, uint systemRadio, uint systemRfid, bool loggingEnabled);

		/// <summary>
		/// Prüft ob ein RFID- Gerät unterstützt wird
		/// </summary>
		/// <returns>true wenn RFID unterstützt wird</returns>
		[DllImport("DRALERIA_PMG1.dll")]
		private static extern bool PmgtiTestRfid();

		/// <summary>
		/// Prüft ob ein Programmier- Gerät unterstützt wird
		/// </summary>
		/// <returns>true wenn Radio unterstützt wird</returns>
		[DllImport("DRALERIA_PMG1.dll")]
		private static extern bool PmgtiTestFunk();

		/// <summary>
		/// Schliesst das Programmierinterface (Pflicht bei sauberem Beenden)
		/// </summary>
		/// <param name="loggingEnabled">pmgti.log – Datei muss im Programmverzeichnis vorhanden sein! Wenn nicht, kommt N%Fehler - anstatt anhalten</param>
		/// <returns>true wenn OK</returns>
		[DllImport("DRALERIA_PMG1.dll")]
		private static extern bool PmgtiClose(bool loggingEnabled);

		/// <summary>
		/// Riefert den aktuellen Status des Programmiergeräts (idle, waiting_sync, sending_block,...)
		/// </summary>
		/// <param name="pStatus">[OUT] Statusnummer (IDLE, WAITING_SYNC, SENDING_BLOCK, SENDING_COMMAND,...)</param>
		/// <returns>Statustext (*) (z.B. „bereit", „warten auf Sync")</returns>
		[DllImport("DRALERIA_PMG1.dll")]
		private static extern IntPtr PmgtiGetStatus(ref uint pStatus);

		/// <summary>
		/// Prüft den Speicher des angeschlossenen Pmgti.
		/// </summary>
		/// <returns>Zeiger auf PMgtiMemType (Adresse des Speicherbaushalts im Empfänger)</returns>
		[DllImport("DRALERIA_PMG1.dll")]
		private static extern IntPtr PmgtiMemChk();

		/// <summary>
		/// Riefert den letzten aufgetretenen Fehler
		/// </summary>
		/// <param name="PFehler">[OUT] N%-Fehlernummer</param>
		/// <returns>Fehlertext zum PFehler falls übergeben, wenn nicht der letzte</returns>
		[DllImport("DRALERIA_PMG1.dll")]
		private static extern IntPtr PmgtiGetError(ref uint PFehler);

		/// <summary>
		/// Bricht den letzten Programmiervorgang ab
		/// </summary>
		/// <returns>Fehlernummer</returns>
		[DllImport("DRALERIA_PMG1.dll")]
		private static extern uint PmgtiCancel();

		/// <summary>
		/// Rücksetzen des Fehlerstatus
		/// </summary>
		/// <returns>Fehlernummer</returns>
		[DllImport("DRALERIA_PMG1.dll")]
		private static extern uint PmgtiResetError();

		/// <summary>
		/// Abrufen der aktuellen Version des PmgtiPro - DLL
		/// </summary>
		/// <returns>Zeichenfolge der Versionsnummer und des Erstellungsdatumm</returns>
		[DllImport("DRALERIA_PMG1.dll")]
		private static extern IntPtr PmgtiGetDllVersion();

		/// <summary>
		/// Aktuell unterstützt werden nur Nummern von 0000 0000 bis 1677 7215
		/// </summary>
		/// <param name="LowHigh"></param>
		/// <returns></returns>
		[DllImport("DRALERIA_PMG1.dll")]
		private static extern uint PmgtiSerial(bool LowHigh);

		/// <summary>
		/// Einlesen von Handsender und Telefon. Anschliessend kann durch GetTxData() in Empfangen- Variable gelesen werden
		/// </summary>
		/// <returns>false wenn Fehler aufgetreten</returns>
		[DllImport("DRALERIA_PMG1.dll")]
		private static extern bool PmgtiTxReadAll();

		/// <summary>
		/// Verwendung z.B. nach TX_READ, TX_WRITE_SYNC, RFID_TAG_READ_SPEEDY, RFID_TAG_READ_FULL
		/// </summary>
		/// <returns>Zeiger auf IRPMgtiTransmitterStruct</returns>
		[DllImport("DRALERIA_PMG1.dll")]
		private static extern IntPtr PmgtiTxGetData();

		/// <summary>
		/// Einlesen eines RFID- Transponders
		/// </summary>
		/// <param name="loggingEnabled">pmgti.log – Datei muss im Programmverzeichnis vorhanden sein! Wenn nicht, kommt N%Fehler - anstatt anhalten</param>
		/// <returns>Zeiger auf RFIDTransponderStruct wenn ok, sonst IntPtr.Zero</returns>
		[DllImport("DRALERIA_PMG1.dll")]
		private static extern IntPtr PmgtiRfidTagRead(bool loggingEnabled);

		/// <summary>
		/// Beschreiben von neuem Transmitter mit Transmitterdaten (Seriennummer und Lostindex)
		/// </summary>
		/// <param name="PSenderWrite">Zeiger auf die entsprechende Strukturdaten (min. Lostindex, Serialnummer b.z.w. erweitert Anlagenschlüssel!)</param>
		/// <returns>false wenn Fehler</returns>
		[DllImport("DRALERIA_PMG1.dll")]
		private static extern bool PmgtiTxWriteKeyCfgSer(Transmitter PSenderWrite);

		/// <summary>
		/// Beschreiben neuer RFID- Transponder mit Lostindex und Serialnummer
		/// </summary>
		/// <param name="pRfid">Zeiger auf RfidTransponder - Daten</param>
		/// <returns>false wenn Fehler</returns>
		[DllImport("DRALERIA_PMG1.dll")]
		private static extern bool PmgtiRfidTagWrite(RfidTransponder pRfid);

		/// <summary>
		/// Läuft besonders eilig ab, da Sender synchron beschrieben wird
		/// </summary>
		/// <param name="PSenderWrite">Zeiger auf die entsprechenden Daten. Bei Tel. nur DirectFlag. Bei Keyless bis zum Key3. Sender (at Bereich). Wichtig bei neuen Sendern SerialNo, LostIndex, Keycode 1-3</param>
		/// <returns>false wenn Fehler</returns>
		[DllImport("DRALERIA_PMG1.dll")]
		private static extern bool PmgtiTxWriteSync(Transmitter PSenderWrite);

		/// <summary>
		/// Schreiben Senderdaten (direkt nach PmgtiTxReadAll möglich (synchron beschreiben) – Sonderfunktion für KeyCtrl/Nutzung von cmdSerLost und anderer Lfd Nr.). Im Klartext mit LostIndex & Seriennr.
		/// </summary>
		/// <param name="PSenderWrite">Zeiger auf Struktur mit LostIndex und Serialnumber!</param>
		/// <returns>false wenn Fehler</returns>
		[DllImport("DRALERIA_PMG1.dll")]
		private static extern bool PmgtiTxWriteSyncKeyCfgSer(Transmitter PSenderWrite);

		/// <summary>
		/// Schreiben des Zielsystem (Anlagenschlüssels) in den Handsender bzw in die Telefonfunktaste per Sync- Write. Nicht binär codiert und vorher isses auch in der falschen Reihenfolge drin
		/// </summary>
		/// <param name="HighLow">[OUT] true: Lowpart</param>
		/// <param name="Anlage">Anlagenschlüssel- Teil der Länge von 4Bytes (32Bits):4x HEX => FFFF</param>
		/// <returns>false wenn Fehler</returns>
		[DllImport("DRALERIA_PMG1.dll")]
		private static extern bool PmgtiTxSetAnlage(bool HighLow, uint Anlage);

		/// <summary>
		/// Neues Einlesen des Transmitters als Sonderfunktion zu IRPTxReadAll - ist schneller - aber ggf. keyless- Daten fehlen dann(z.B. KeylLostIndex)
		/// </summary>
		/// <returns>false wenn Fehler</returns>
		[DllImport("DRALERIA_PMG1.dll")]
		private static extern bool PmgtiTxReadCfgSer();

		/// <summary>
		/// Einlesen der Batteriespannung des Emmitters (Sync. anmelden notwendig!)
		/// </summary>
		/// <returns>false wenn Fehler</returns>
		[DllImport("DRALERIA_PMG1.dll")]
		private static extern bool PmgtiTxReadTasBatt();

		#endregion

		/// <summary>
		/// This is the number of mapping entries in each native block transfer.
		/// </summary>
		public const int CHUNK_SIZE = 64;

		public static ILog log = LogManager.GetLogger(typeof(ProgrammingDevice));

		#region Wrapper für virtuelle Seriellen Schnittstellen

		/// <summary>
		/// Reads virtual serials
		/// </summary>
		/// <returns>Zeiger auf Pmgti_VirtualSerial Struktur im Speicher</returns>
		public static VirtualSerial GetVirtualSerials()
		{
			// The pointer is not checked for zero, so a failed native read surfaces as a
			// marshalling exception.
			IntPtr p = PmgtiVirtRead();
			return (VirtualSerial) Marshal.PtrToStructure(p, typeof (VirtualSerial));
		}

		/// <summary>
		/// Deletes virtual serials
		/// </summary>
		/// <returns>true wenn ok, false bei error</returns>
		public static bool DeleteVirtualSerials()
		{
			bool ok = PmgtiVirtDelete();

			// The bool result alone does not show a device error, so the native error store is
			// checked as well.
			ThrowVirtualsSerialExceptionIfPmgtiError();

			return ok;
		}

		private static void ThrowVirtualsSerialExceptionIfPmgtiError()
		{
			// This throws on any nonzero code from the native error store, including a code left
			// over from an earlier call unless ResetError ran before.
			Error e = GetError();
			if (e.ErrorCode != 0)
			{
				// ERROR_READING_EEPROM is the fallback code. Casting a uint to an enum never
				// throws in C#, so any nonzero native code becomes an Errors value, even one that
				// is undefined.
				Errors myErr = Errors.ERROR_READING_EEPROM;
				try
				{
					myErr = (Errors)e.ErrorCode;
				}
				catch
				{
				}

				throw new PmgtiErrorException(
					string.Format("Das Programmiergerät meldet Fehler Nr. {0} ({1})", e.ErrorCode, e.ErrorDescription),
					myErr);
			}
		}

		#endregion

		#region Wrapper für Empfängerprogrammierung

		/// <summary>
		/// Liest alle allgemeinen Empfängerdaten
		/// </summary>
		public static Receiver ReadReceiverGeneral()
		{
			try
			{
				// Native failures usually show as a return value and not as a managed exception.
				// This catch only covers marshalling or DLL loading faults.
				return PmgtiMemReadEinmal();
			}
			catch (Exception)
			{
				throw new PmgtiErrorException("Cannot read receiver data (Einmalige Daten)",
				                              Errors.ERROR_READING_EEPROM);
			}
		}

		/// <summary>
		/// Schreibt allgemeine Empfängerdaten
		/// </summary>
		/// <param name="receiver">Structure containing all receiver general data</param>
		public static void WriteReceiverGeneral(Receiver receiver)
		{
			try
			{
				// The returned error number is ignored here. Callers check GetError afterwards.
				PmgtiMemWriteEinmal(receiver);
			}
			catch
			{
				throw new PmgtiErrorException("Error writing base data for receiver", Errors.ERROR_WRITING_EEPROM);
			}
		}

		/// <summary>
		/// Verifies password
		/// </summary>
		public static bool PasswordCheck(Password password)
		{
			try
			{
				return PmgtiMemChkPass(password);
			}
			catch (Exception)
			{
				throw new PmgtiErrorException("Error checking_password", Errors.ERROR_CHECKING);
			}
		}

		/// <summary>
		/// Sets the password in the receiver
		/// </summary>
		public static bool PasswordSet(Password password)
		{
			try
			{
				return PmgtiMemSetPass(password);
			}
			catch
			{
				throw new PmgtiErrorException("Error setting_password", Errors.ERROR_WRITING_EEPROM);
			}
		}

		/// <summary>
		/// Liest die Arbeitsmodi eines Relais
		/// </summary>
		/// <param name="relais">Relaisnummer</param>
		/// <returns>Arbeitsmodistruktur</returns>
		public static IRP.Relais ReadRelais(ReceiverTransmitter.Relais relais)
		{
			// The enum value is cast to the native relay number. The import documents 0 to 3, so
			// the enum values A to D are expected to match them.
			return PmgtiMemReadRelais((byte) relais);
		}

		/// <summary>
		/// Schreibt die Arbeitsmodi eines Relais
		/// </summary>
		/// <param name="relais">Which relais to write</param>
		/// <param name="relaisData">Relaisstruktur</param>
		public static void WriteRelais(ReceiverTransmitter.Relais relais, IRP.Relais relaisData)
		{
			// A null relay is skipped silently, so that relay's stored modes stay unchanged.
			if (relaisData != null)
			{
				byte relaisNumber = (byte) relais;
				PmgtiMemWriteRelais(relaisNumber, relaisData);
			}
		}

		/// <summary>
		/// Liest die Senderzuordnungen eines 64- Sender- Blocks
		/// </summary>
		/// <param name="offset">first transmitter of the block (0, 64, 128, ...)</param>
		/// <returns>Zeiger auf 64 Senderzuordnungen</returns>
		public static ReceiverTransmitter[] ReadReceiverTransmitter64(int offset)
		{
			try
			{
				IntPtr p = PmgtiMemReadSender64((uint)offset);

				return MarshalNativeReceiverTransmitterToManaged(p);
			}
			catch (Exception)
			{
				throw new PmgtiErrorException("Error reading block of 64 transmitters for receiver",
											  Errors.ERROR_READING_EEPROM);
			}
		}

		public static ReceiverTransmitter[] MarshalNativeReceiverTransmitterToManaged(IntPtr ptr)
		{
		    // The native pointer is read as 64 consecutive structs of
		    // Marshal.SizeOf(ReceiverTransmitterStruct) each. A pointer to fewer entries would
		    // read past the native data.
		    var convertedArray = new ReceiverTransmitter[CHUNK_SIZE];
            for (int i = 0; i < CHUNK_SIZE; i++)
            {
                ReceiverTransmitterStruct rt = (ReceiverTransmitterStruct)Marshal.PtrToStructure(ptr, typeof(ReceiverTransmitterStruct));
                convertedArray[i] = new ReceiverTransmitter() {DataAsStruct = rt};
                // The native 64-entry block is never freed here.
                ptr = IntPtr.Add(ptr, Marshal.SizeOf(typeof(ReceiverTransmitterStruct)));
            }
            return convertedArray;
        }

		/// <summary>
		/// Programs transmitter data to receiver's bank
		/// </summary>
		/// <param name="offset">Start position of 64 transmitter data</param>
		/// <param name="rt">64 Transmitter data</param>
		public static void WriteReceiverTransmitter64(int offset, ReceiverTransmitterStruct[] rt)
		{
			// The buffer is laid out with the managed marshalled size, and the array passed in
			// must contain at least CHUNK_SIZE entries, or rt[i] throws.
			int size = Marshal.SizeOf(typeof(ReceiverTransmitterStruct));

			// neue Methode - PmgtiProDll kommt nicht mit Size of ifdef struct klar.
			IntPtr ptr = Marshal.AllocHGlobal(size * CHUNK_SIZE);

			try
			{
				for (int i = 0; i < CHUNK_SIZE; i++)
				{
					IntPtr addr = IntPtr.Add(ptr, (i * size));
					// fDeleteOld is false because the freshly allocated memory holds no earlier
					// structures that would need freeing.
					Marshal.StructureToPtr(rt[i], addr, false);
				}

				// The native call returns an error number that is not checked here. Callers check
				// GetError afterwards.
				PmgtiMemWriteSender64((uint)offset, ptr);		
			}
			catch (Exception)
			{
				throw new PmgtiErrorException("Error writing data of 64 transmitters for receiver", Errors.ERROR_WRITING_EEPROM);
			}
			finally
			{
				// The buffer is freed in every case, including when the native call or marshalling
				// throws.
				Marshal.FreeHGlobal(ptr);	
			}
		}

		/// <summary>
		/// Reads one receiver transmitter mapping
		/// </summary>
		/// <param name="position">Absolute position in receiver</param>
		/// <returns>Transmitter data</returns>
		public static ReceiverTransmitter ReadReceiverTransmitter(int position)
		{
			try
			{
				return PmgtiMemReadSender((uint) position);
			}
			catch
			{
				throw new PmgtiErrorException("Error readinig single transmitter data for receiver",
				                              Errors.ERROR_READING_EEPROM);
			}
		}

		/// <summary>
		/// Programs transmitter to receiver's program bank
		/// </summary>
		/// <param name="position">Nth transmitter data in receiver (between 0 and 1999)</param>
		/// <param name="rt">Transmitter data</param>
		public static void WriteReceiverTransmitter(int position, ReceiverTransmitter rt)
		{
			try
			{
				// The native import documents position 0 to 1999, and the value is not
				// range-checked before the cast to uint.
				PmgtiMemWriteSender((uint) position, rt);
			}
			catch
			{
				throw new PmgtiErrorException("Error writing single transmitter data for receiver",
				                              Errors.ERROR_WRITING_EEPROM);
			}
		}

		/// <summary>
		/// Lies alle Empfängerdaten
		/// </summary>
		/// <param name="callback"></param>
		public static Receiver ReadAllReceiverData(StatusCallback callback)
		{
			const int stepsReadGeneral = 1;
			const int stepsReadRelaisOrAnlagenSchluessel = 1;
			const float relayReadsEquivalentToStepsPerSender = 0.0f;
			Progress p = new Progress(callback);
			p.StepsTotal = stepsReadGeneral +
			               (stepsReadRelaisOrAnlagenSchluessel*4) +
			               (int) (relayReadsEquivalentToStepsPerSender*500);

			log.Debug("Allgemeine Empfängerdaten lesen...");

			p.SetStatus("ReadGeneralReceiverData", null, stepsReadGeneral);
			Receiver r = ReadReceiverGeneral();

			// The total is recomputed once the real transmitter count is known. The
			// per-transmitter weight is 0.0, so the total stays 1 + 4 = 5 either way.
			p.StepsTotal = stepsReadGeneral +
			               (stepsReadRelaisOrAnlagenSchluessel*4) +
			               (int) (relayReadsEquivalentToStepsPerSender*r.LastUsedTransmitter);
			ThrowEEpromExceptionIfPmgtiError();

			log.Debug("Lese Daten Relais A...");
			p.SetStatus("ReadingDataRelais", "A", stepsReadRelaisOrAnlagenSchluessel);
			r.RelaisA = ReadRelais(ReceiverTransmitter.Relais.A);
			ThrowEEpromExceptionIfPmgtiError();

			log.Debug("Lese Daten Relais B...");
			p.SetStatus("ReadingDataRelais", "B", stepsReadRelaisOrAnlagenSchluessel);
			r.RelaisB = ReadRelais(ReceiverTransmitter.Relais.B);
			ThrowEEpromExceptionIfPmgtiError();

			log.Debug("Lese Daten Relais C...");
			p.SetStatus("ReadingDataRelais", "C", stepsReadRelaisOrAnlagenSchluessel);
			r.RelaisC = ReadRelais(ReceiverTransmitter.Relais.C);
			ThrowEEpromExceptionIfPmgtiError();

			log.Debug("Lese Daten Relais D...");
			p.SetStatus("ReadingDataRelais", "D", stepsReadRelaisOrAnlagenSchluessel);
			r.RelaisD = ReadRelais(ReceiverTransmitter.Relais.D);
			ThrowEEpromExceptionIfPmgtiError();

			// it is important to read transmitters AFTER reading receiver
			// because there is no indicator which transmitters are in use and
			// the only supplied information is LastTransmitter (in receivers data)
			r.Mappings = new ReceiverTransmitter[r.LastUsedTransmitter];

			// Blocks are fetched only while the block start is below LastUsedTransmitter, capped
			// at ceil(2000/64) = 32 blocks. For example, LastUsedTransmitter = 130 reads blocks 0,
			// 1 and 2 and stops, because 3*64 = 192 is not below 130.
			for (int cnt = 0; cnt < (2000 + CHUNK_SIZE - 1)/CHUNK_SIZE && cnt*CHUNK_SIZE < r.LastUsedTransmitter; cnt++)
			{
				log.DebugFormat("Lese Senderdaten Block {0}...", cnt + 1);

				p.SetStatus("ReadingTransmitterData", cnt*CHUNK_SIZE, Convert.ToInt32(r.LastUsedTransmitter), 1);
				ReceiverTransmitter[] tx = ReadReceiverTransmitter64(cnt*CHUNK_SIZE);
				ThrowEEpromExceptionIfPmgtiError();

				log.Debug("Schreibe Senderdaten in Array...");
				// Only entries below LastUsedTransmitter are copied, since Mappings has exactly
				// that length. The rest of the last block is dropped; with 130 entries, block 2
				// keeps tx[0] and tx[1].
				for (int i = 0; i < CHUNK_SIZE && (cnt*CHUNK_SIZE) + i < r.LastUsedTransmitter; i++)
					r.Mappings[(cnt*CHUNK_SIZE) + i] = tx[i];
			}

			log.Debug("Daten vollständig gelesen.");
			p.SetStatus("AllDataRead", null, 0);

			return r;
		}

		/// <summary>
		/// This has the same behaviour as the virtual-serial check. Any nonzero native error code
		/// is turned into a PmgtiErrorException carrying the native description.
		/// </summary>
		private static void ThrowEEpromExceptionIfPmgtiError()
		{
			Error e = GetError();
			if (e.ErrorCode != 0)
			{
				Errors myErr = Errors.ERROR_READING_EEPROM;
				try
				{
					myErr = (Errors)e.ErrorCode;
				}
				catch
				{
				}

				throw new PmgtiErrorException(
					string.Format("Das Programmiergerät meldet Fehler Nr. {0} ({1})", e.ErrorCode, e.ErrorDescription),
					myErr);
			}
		}

		/// <summary>
		/// Schreibt alle Empfängerdaten
		/// </summary>
		/// <param name="r"></param>
		/// <param name="callback"></param>
		public static void WriteAllReceiverData(Receiver r, StatusCallback callback)
		{
			const int stepWriteGeneralData = 1;
			const int stepWriteRelaisOrAnlagenSchluessel = 1;
			const int stepWriteMappingsBlock = 1;
			int stepWriteMappingsEachStepOneEntry = 0;
			Progress p = new Progress(callback);
			// The total is 1 + 1 + 4 + 0*LastUsedTransmitter = 6 steps.
			p.StepsTotal = stepWriteMappingsBlock + stepWriteGeneralData +
			               (stepWriteRelaisOrAnlagenSchluessel*4) +
			               (int) (stepWriteMappingsEachStepOneEntry*r.LastUsedTransmitter);

			// Any stale error state is cleared first, so the check below only reports errors
			// raised by this write sequence.
			ResetError();
			ThrowEEpromExceptionIfPmgtiError();

			try
			{
				p.SetStatus("WriteGeneralReceiverData", null, stepWriteGeneralData);
				WriteReceiverGeneral(r);
				ThrowEEpromExceptionIfPmgtiError();

				p.SetStatus("WriteRelayData", "A", stepWriteRelaisOrAnlagenSchluessel);
				WriteRelais(ReceiverTransmitter.Relais.A, r.RelaisA);
				ThrowEEpromExceptionIfPmgtiError();

				p.SetStatus("WriteRelayData", "B", stepWriteRelaisOrAnlagenSchluessel);
				WriteRelais(ReceiverTransmitter.Relais.B, r.RelaisB);
				ThrowEEpromExceptionIfPmgtiError();

				p.SetStatus("WriteRelayData", "C", stepWriteRelaisOrAnlagenSchluessel);
				WriteRelais(ReceiverTransmitter.Relais.C, r.RelaisC);
				ThrowEEpromExceptionIfPmgtiError();

				p.SetStatus("WriteRelayData", "D", stepWriteRelaisOrAnlagenSchluessel);
				WriteRelais(ReceiverTransmitter.Relais.D, r.RelaisD);
				ThrowEEpromExceptionIfPmgtiError();

				// The first argument is stepWriteMappingsEachStepOneEntry, which is 0, so each block
				// call adds no progress steps.
				WriteTransmitterData64ItemsAtATime(stepWriteMappingsEachStepOneEntry, p, r);
			}
			finally
			{
				// The native memory is released after the last block, and also when a step fails.
				ReleaseReceiver();
			}
			ThrowEEpromExceptionIfPmgtiError();
		}

		private static void WriteTransmitterData64ItemsAtATime(int stepWriteMappingsBlock, Progress p, Receiver r)
		{
			// This uses the same block bound as the read. Writing 130 entries sends blocks 0, 1
			// and 2, and the third block carries 2 used entries and 62 default structs.
			for (int blockCnt = 0; blockCnt < (2000 + CHUNK_SIZE - 1)/CHUNK_SIZE && blockCnt*CHUNK_SIZE < r.LastUsedTransmitter; blockCnt++)
			{
				p.SetStatus("WriteTransmitterData", (blockCnt*CHUNK_SIZE) + 1, Convert.ToInt32(r.LastUsedTransmitter),
				            stepWriteMappingsBlock);

				var chunk64Items = new ReceiverTransmitterStruct[CHUNK_SIZE];
				for (int j = 0; j < CHUNK_SIZE; j++)
				{
					int mapIndex = (blockCnt*CHUNK_SIZE) + j;
					// Slots at or past LastUsedTransmitter keep their default struct value, so a
					// full 64-entry block is always sent. Mappings must hold at least
					// LastUsedTransmitter entries, and none of them may be null.
					if (mapIndex < r.LastUsedTransmitter)
						chunk64Items[j] = r.Mappings[mapIndex].DataAsStruct;
				}
				WriteReceiverTransmitter64(blockCnt*CHUNK_SIZE, chunk64Items);
				ThrowEEpromExceptionIfPmgtiError();
			}

			// The final status reports LastUsedTransmitter of LastUsedTransmitter, so the progress
			// display ends at its maximum.
			p.SetStatus("WriteTransmitterData", Convert.ToInt32(r.LastUsedTransmitter),
			            Convert.ToInt32(r.LastUsedTransmitter), stepWriteMappingsBlock);
		}

		/// <summary>
		/// Write transmitters one by one. VERY slow. Use 64 Item Methods for bulk Programming!
		/// </summary>
		/// <param name="stepWriteMappingsBlock"></param>
		/// <param name="p"></param>
		/// <param name="r"></param>
		private static void WriteTransmitterDataInSingleSteps(int stepWriteMappingsBlock, Progress p, Receiver r)
		{
			// This loop stops at the first null mapping, and Mappings must have 2000 entries or be
			// null-terminated, or the indexer throws.
			for (int i = 0; i < 2000; i++)
			{
				// Progress is only reported every 10 entries to limit callback traffic on this
				// slow path.
				if (i%10 == 0)
					p.SetStatus("WriteTransmitterData", i + 1, 2000, stepWriteMappingsBlock);

				if (r.Mappings[i] == null)
					break;
				WriteReceiverTransmitter(i, r.Mappings[i]);
				ThrowEEpromExceptionIfPmgtiError();
			}
		}

		/// <summary>
		/// Löscht Empfängerspeicher
		/// </summary>
		public static void EraseReceiver()
		{
			try
			{
				PmgtiMemClear();
			}
			catch
			{
				throw new PmgtiErrorException("Error ersasing receiver", Errors.ERROR_WRITING_EEPROM);
			}
		}

		/// <summary>
		/// Gibt den belegten Empfängerspeicher wieder frei
		/// </summary>
		public static void ReleaseReceiver()
		{
			try
			{
				PmgtiMemFree();
			}
			catch
			{
				throw new PmgtiErrorException("Error releasing receiver", Errors.ERROR_WRITING_EEPROM);
			}
		}

		#endregion	

		#region Wrapper für RFID- Empfängerprogrammierung

		/// <summary>
		/// Liest alle allgemeinen Empfängerdaten
		/// </summary>
		public static Reader ReadReaderGeneral()
		{
			try
			{
				return PmgtiRfidMemReadEinmal();
			}
			catch (Exception)
			{
				throw new PmgtiErrorException("Cannot read reader data (Einmalige Daten)",
				                              Errors.ERROR_READING_EEPROM);
			}
		}

		/// <summary>
		/// Schreibt allgemeine Empfängerdaten
		/// </summary>
		/// <param name="reader"></param>
		public static void WriteReaderGeneral(Reader reader)
		{
			try
			{
				PmgtiRfidMemWriteEinmal(reader);
			}
			catch
			{
				throw new PmgtiErrorException("Error writing base data for reader", Errors.ERROR_WRITING_EEPROM);
			}
		}

		/// <summary>
		/// Verifies password for reader
		/// </summary>
		public static bool RfidPasswordCheck(Password password)
		{
			try
			{
				return PmgtiRfidMemChkPass(password);
			}
			catch
			{
				throw new PmgtiErrorException("Error checking_password", Errors.ERROR_CHECKING);
			}
		}

		/// <summary>
		/// Sets the password in the reader
		/// </summary>
		public static bool RfidPasswordSet(Password password)
		{
			try
			{
				return PmgtiRfidMemSetPass(password);
			}
			catch
			{
				throw new PmgtiErrorException("Error setting_password", Errors.ERROR_WRITING_EEPROM);
			}
		}

		/// <summary>
		/// Liest die Arbeitsmodi eines Relais
		/// </summary>
		/// <param name="relais">Relaisnummer</param>
		/// <returns>Arbeitsmodistruktur</returns>
		public static Rfid.Relais ReadRfidRelais(ReaderTransponder.Relais relais)
		{
			return PmgtiRfidMemReadRelais((byte)relais);
		}

		/// <summary>
		/// Schreibt die Arbeitsmodi eines Relais
		/// </summary>
		/// <param name="relais">Which relais to write</param>
		/// <param name="relaisData">Relaisstruktur</param>
		public static void WriteRfidRelais(ReaderTransponder.Relais relais, Rfid.Relais relaisData)
		{
			if (relaisData != null)
			{
				byte relaisNumber = (byte)relais;
				PmgtiRfidMemWriteRelais(relaisNumber, relaisData);
			}
		}

		/// <summary>
		/// Liest die Transponderzuordnungen eines 64- Transponder- Blocks
		/// </summary>
		/// <param name="offset">First transponder of the block (0, 64, 128, ...)</param>
		/// <returns>Zeiger auf 64 Transponderzuordnungen</returns>
		public static ReaderTransponder[] ReadRfidReaderTransponder64(int offset)
		{
			try
			{
				IntPtr p = PmgtiRfidMemReadTag64((uint)offset);

				return MarshalNativeReaderTransponderToManaged(p);
			}
			catch (Exception)
			{
				throw new PmgtiErrorException("Error reading block of 64 transponders for reader",
											  Errors.ERROR_READING_EEPROM);
			}
		}

        public static ReaderTransponder[] MarshalNativeReaderTransponderToManaged(IntPtr ptr)
        {
            // The native pointer is read as 64 consecutive ReaderTransponderStructs, as in the
            // transmitter version.
            var convertedArray = new ReaderTransponder[CHUNK_SIZE];
            for (int i = 0; i < CHUNK_SIZE; i++)
            {
                ReaderTransponderStruct rt = (ReaderTransponderStruct)Marshal.PtrToStructure(ptr, typeof(ReaderTransponderStruct));
                convertedArray[i] = new ReaderTransponder() { DataAsStruct = rt };
                ptr = IntPtr.Add(ptr, Marshal.SizeOf(typeof(ReaderTransponderStruct)));
            }
            return convertedArray;
        }

		/// <summary>
		/// Programs transponder data to reader's bank
		/// </summary>
		/// <param name="offset">Start position of 64 transponder data</param>
		/// <param name="rt">64 Transponder data</param>
		public static void WriteRfidReaderTransponder64(int offset, ReaderTransponderStruct[] rt)
		{
			int size = Marshal.SizeOf(typeof(ReaderTransponderStruct));

			// neue Methode - PmgtiProDll kommt nicht mit Size of ifdef struct klar.
			IntPtr ptr = Marshal.AllocHGlobal(size * CHUNK_SIZE);

			try
			{
				for (int i = 0; i < CHUNK_SIZE; i++)
				{
					IntPtr addr = IntPtr.Add(ptr, (i*size));
					Marshal.StructureToPtr(rt[i], addr, false);
				}

				PmgtiRfidMemWriteTag64((uint) offset, ptr);
			}
			catch (Exception)
			{
				throw new PmgtiErrorException("Error writing data of 64 transponders for reader",
											  Errors.ERROR_WRITING_EEPROM);
			}
			finally
			{
				Marshal.FreeHGlobal(ptr);
			}
		}

		/// <summary>
		/// Lies alle Empfängerdaten
		/// </summary>
		/// <param name="callback"></param>
		public static Reader RfidReadAllReceiverData(StatusCallback callback)
		{
			const int stepsReadGeneral = 1;
			const int stepsReadRelaisOrAnlagenSchluessel = 1;
			const float relayReadsEquivalentToStepsPerSender = 0.0f;
			Progress p = new Progress(callback);
			p.StepsTotal = stepsReadGeneral +
			               (stepsReadRelaisOrAnlagenSchluessel*2) +
			               (int)(relayReadsEquivalentToStepsPerSender * 500);

			log.Debug("Allgemeine Reader lesen...");

			p.SetStatus("ReadGeneralReaderData", null, stepsReadGeneral);
			Reader r = ReadReaderGeneral();

			p.StepsTotal = stepsReadGeneral + (stepsReadRelaisOrAnlagenSchluessel * 2) + (int)(relayReadsEquivalentToStepsPerSender * r.LastUsedTransponder);
			ThrowEEpromExceptionIfPmgtiError();

			log.Debug("Lese Daten Relais A...");
			p.SetStatus("ReadingDataRelais", "A", stepsReadRelaisOrAnlagenSchluessel);
			r.RelaisA = ReadRfidRelais(ReaderTransponder.Relais.A);
			ThrowEEpromExceptionIfPmgtiError();

			log.Debug("Lese Daten Relais B...");
			p.SetStatus("ReadingDataRelais", "B", stepsReadRelaisOrAnlagenSchluessel);
			r.RelaisB = ReadRfidRelais(ReaderTransponder.Relais.B);
			ThrowEEpromExceptionIfPmgtiError();

			// it is important to read transponders AFTER reading reader data
			// because there is no indicator which transponders are in use and
			// the only supplied information is LastTransponder (in readers data)
			r.Mappings = new ReaderTransponder[r.LastUsedTransponder];

			// The same block bound applies as for transmitters: blocks are read while the block
			// start is below LastUsedTransponder, up to 32 blocks.
			for (int cnt = 0; cnt < (2000 + CHUNK_SIZE - 1) / CHUNK_SIZE && cnt * CHUNK_SIZE < r.LastUsedTransponder; cnt++)
			{
				log.DebugFormat("Lese Transponderdaten Block {0}...", cnt + 1);

				p.SetStatus("ReadingTransponderData", cnt * CHUNK_SIZE,
				            Convert.ToInt32(r.LastUsedTransponder), 1);
				ReaderTransponder[] tx = ReadRfidReaderTransponder64(cnt * CHUNK_SIZE);
				ThrowEEpromExceptionIfPmgtiError();

				log.Debug("Schreibe Transponderdaten in Array...");
				for (int i = 0; i < CHUNK_SIZE && (cnt * CHUNK_SIZE) + i < r.LastUsedTransponder; i++)
					r.Mappings[(cnt * CHUNK_SIZE) + i] = tx[i];
			}

			log.Debug("Daten vollständig gelesen.");
			p.SetStatus("AllDataRead", null, 0);

			return r;
		}

		/// <summary>
		/// Schreibt alle Empfängerdaten
		/// </summary>
		/// <param name="r"></param>
		/// <param name="callback"></param>
		public static void RfidWriteAllReaderData(Reader r, StatusCallback callback)
		{
			const int stepWriteGeneralData = 1;
			const int stepWriteRelaisOrAnlagenSchluessel = 1;
			const int stepWriteMappingsBlock = 1;
			int stepWriteMappingsEachStepOneEntry = 0;
			Progress p = new Progress(callback);
			p.StepsTotal = stepWriteMappingsBlock + stepWriteGeneralData +
			               (stepWriteRelaisOrAnlagenSchluessel * 2) +
			               (int)(stepWriteMappingsEachStepOneEntry * r.LastUsedTransponder);

			ResetError();
			ThrowEEpromExceptionIfPmgtiError();

			try
			{
				p.SetStatus("WriteGeneralReaderData", null, stepWriteGeneralData);
				WriteReaderGeneral(r);
				ThrowEEpromExceptionIfPmgtiError();

				p.SetStatus("WriteRelayData", "A", stepWriteRelaisOrAnlagenSchluessel);
				WriteRfidRelais(ReaderTransponder.Relais.A, r.RelaisA);
				ThrowEEpromExceptionIfPmgtiError();

				p.SetStatus("WriteRelayData", "B", stepWriteRelaisOrAnlagenSchluessel);
				WriteRfidRelais(ReaderTransponder.Relais.B, r.RelaisB);
				ThrowEEpromExceptionIfPmgtiError();

				// The stepWriteMappingsEachStepOneEntry argument is 0, so block writes add no
				// progress.
				WriteTransponderData64ItemsAtATime(stepWriteMappingsEachStepOneEntry, p, r);
			}
			finally
			{
				ReleaseReader();
			}
			ThrowEEpromExceptionIfPmgtiError();
		}

		private static void WriteTransponderData64ItemsAtATime(int stepWriteMappingsBlock, Progress p, Reader r)
		{
			for (int blockCnt = 0; blockCnt < (2000 + CHUNK_SIZE - 1) / CHUNK_SIZE && blockCnt * CHUNK_SIZE < r.LastUsedTransponder; blockCnt++)
			{
				p.SetStatus("WriteTransponderData", (blockCnt * CHUNK_SIZE) + 1,
				            Convert.ToInt32(r.LastUsedTransponder),
				            stepWriteMappingsBlock);

				var chunk64Items = new ReaderTransponderStruct[CHUNK_SIZE];
				for (int j = 0; j < CHUNK_SIZE; j++)
				{
					int mapIndex = (blockCnt * CHUNK_SIZE) + j;

				    // Entries past the used count stay default so that every write sends exactly
				    // 64 structs.
				    if (mapIndex >= r.LastUsedTransponder) continue;
				    
                    chunk64Items[j] = r.Mappings[mapIndex].DataAsStruct;
				}
				WriteRfidReaderTransponder64(blockCnt * CHUNK_SIZE, chunk64Items);
				ThrowEEpromExceptionIfPmgtiError();
			}

			p.SetStatus("WriteRfidTransponderData", Convert.ToInt32(r.LastUsedTransponder),
						Convert.ToInt32(r.LastUsedTransponder), stepWriteMappingsBlock);
		}

		/// <summary>
		/// Gibt den belegten Empfängerspeicher wieder frei
		/// </summary>
		public static void ReleaseReader()
		{
			try
			{
				PmgtiRfidMemFree();
			}
			catch
			{
				throw new PmgtiErrorException("Error releasing reader", Errors.ERROR_WRITING_EEPROM);
			}
		}

		#endregion

		/// <summary>
		/// Erlaubt die Treiber- Optionen zu setzen
		/// </summary>
		/// <param name="system">Virtuelle Schnittstellennummern</param>
		/// <returns>true wenn ok</returns>
		public static bool Open(SystemParams system)
		{
			// Open always enables native logging, and the import notes that pmgti.log must then
			// exist in the program directory.
			log.InfoFormat("Open programming device #{0}, radio #{1}, rfid #{2}", system.ProgrammingDevice, system.Radio, system.Rfid);
			return PmgtiOpen(system.ProgrammingDevice, system.Radio, system.Rfid, true);
		}

		/// <summary>
		/// Erlaubt die Treiber- Optionen zu setzen
		/// </summary>
		/// <param name="system">Virtuelle Schnittstellennummern</param>
		/// <returns>true wenn ok</returns>
		public static bool OpenWithoutLogging(SystemParams system)
		{
			return PmgtiOpen(system.ProgrammingDevice, system.Radio, system.Rfid, false);
		}

		/// <summary>
		/// Prüft ob RFID unterstützt wird auf dem verwendeten Programmiergerät
		/// </summary>
		/// <returns></returns>
		public static bool IsRfid()
		{
			log.Info("Checking whether RFID is supported");
			bool isSupported = PmgtiTestRfid();
			log.Info(isSupported ? "RFID is supported" : "RFID is NOT supported");
			return isSupported;
		}

		/// <summary>
		/// Prüft ob Radio (IRP 434) unterstützt wird auf dem verwendeten Programmiergerät
		/// </summary>
		/// <returns></returns>
		public static bool IsRadio()
		{
			log.Info("Checking whether Radio is supported");
			bool isSupported = PmgtiTestFunk();
			log.Info(isSupported ? "Radio is supported" : "Radio is NOT supported");
			return isSupported;
		}

		/// <summary>
		/// Schliesst das Programmierinterface
		/// </summary>
		/// <returns></returns>
		public static bool Close()
		{
			return PmgtiClose(true);
		}

		/// <summary>
		/// Modifizierte Methode zum Ausschalten ohne daß
		/// pmgti.log geschrieben wird
		/// </summary>
		/// <returns></returns>
		public static bool CloseWithoutLogging()
		{
			return PmgtiClose(false);
		}

		/// <summary>
		/// Riefert den aktuellen Status des Programmiergeräts (idle, waiting_sync, sending_block, usw.)
		/// </summary>
		/// <returns></returns>
		public static Status GetStatus()
		{
			Status s = new Status();
			uint status = 0;
			// The native call fills status through the ref argument and returns the text.
			s.StatusDescription = Marshal.PtrToStringAnsi(PmgtiGetStatus(ref status));
			s.StatusCode = (Statuus)status;
			return s;
		}

		/// <summary>
		/// Prüft den Speicher der Programmiergeräte
		/// </summary>
		/// <returns></returns>
		public static MemoryType GetMemoryType()
		{
			// The pointer is not checked for zero before marshalling.
			IntPtr p = PmgtiMemChk();			
			return (MemoryType) Marshal.PtrToStructure(p, typeof(MemoryType));
		}

		/// <summary>
		/// Gibt den letzten aufgetretenen Fehler der Programmiergeräte zurück
		/// </summary>
		/// <returns></returns>
		public static Error GetError()
		{
			Error e = new Error();
			uint error = 0;
			// The code comes out through the ref argument. Zero means no error, which is what
			// Error.IsError tests.
			e.ErrorDescription = Marshal.PtrToStringAnsi(PmgtiGetError(ref error));
			e.ErrorCode = error;
			return e;
		}

		/// <summary>
		/// Bricht den aktuellen Vorgang ab
		/// </summary>
		public static void Cancel()
		{
			PmgtiCancel();
		}

		/// <summary>
		/// Rücksetzung des Fehlerzustands
		/// </summary>
		public static void ResetError()
		{
			PmgtiResetError();
		}

		/// <summary>
		/// Gibt die low- Serial zurück (dieser Anteil existiert auf allen Pmgti's)
		/// </summary>
		/// <returns></returns>
		public static uint GetPmgtiSerial1()
		{
			return PmgtiSerial(false);
		}

		/// <summary>
		/// Gibt die high- Serial zurück (diser Anteil existiert und ist verschieden von 0 auf allen high- Pmgti's)
		/// </summary>
		/// <returns></returns>
		public static uint GetPmgtiSerial2()
		{
			return PmgtiSerial(true);
		}

		/// <summary>
		/// Einlesen von Handsender
		/// Anschliessend kann durch GetTransmitterData() in Empfangen- Variable gelesen werden
		/// </summary>
		/// <returns>false wenn Fehler aufgetreten</returns>
		public static bool ReadTransmitterData()
		{
			return PmgtiTxReadAll();
		}

		/// <summary>
		/// Gibt die zuletzt bei PmgtiTxReadAll eingelesenen Daten zurück
		/// </summary>
		/// <returns>Transmitterdaten</returns>
		public static Transmitter GetTransmitterData()
		{
			try
			{
				// This returns the data captured by the last read call, so ReadTransmitterData
				// must have run first.
				IntPtr p = PmgtiTxGetData();
				return (Transmitter) Marshal.PtrToStructure(p, typeof (Transmitter));
			}
			catch (Exception)
			{
				throw new PmgtiErrorException("Error reading transmitter", Errors.ERROR_READING_TRANSMITTER);
			}
		}

		/// <summary>
		/// Gibt die zuletzt bei PmgtiRfidTagRead eingelesenen Daten zurück
		/// </summary>
		/// <returns>RFID- Daten</returns>
		public static RfidTransponder GetRfidData()
		{
			try
			{
				// This performs a new tag read with logging off. The native call documents
				// IntPtr.Zero when nothing is read, and that case ends up in the RFID_ERROR
				// exception.
				IntPtr p = PmgtiRfidTagRead(false);
				return (RfidTransponder)Marshal.PtrToStructure(p, typeof(RfidTransponder));
			}
			catch (Exception)
			{
				throw new PmgtiErrorException("Error reading RFID transponder", Errors.RFID_ERROR);
			}
		}

		/// <summary>
		/// Schreibt die Seriennummer und den LostIndex in den Sender
		/// </summary>
		/// <returns></returns>
		public static bool WriteSerialNoAndLostIndex(int serialNo, int lostIndex)
		{
			// The signed arguments are cast to uint unchecked, so negative values wrap around.
			Transmitter t = new Transmitter { LostIndex = (uint)lostIndex, SerialNo = (uint)serialNo };

			return PmgtiTxWriteKeyCfgSer(t);
		}

		/// <summary>
		/// Schreibt eine neue Seriennummer und den LostIndex in den RFID Transponder
		/// Zuerst muss der Transponder eingelesen sein!
		/// </summary>
		/// <param name="serialNo"></param>
		/// <param name="lostIndex"></param>
		/// <returns></returns>
		public static bool WriteRfidSerialNoAndLostIndex(int serialNo, int lostIndex)
		{
			RfidTransponder rfid = new RfidTransponder() { LostIndex = lostIndex, SerialNo = (uint)serialNo };

			return PmgtiRfidTagWrite(rfid);
		}

		public static bool WriteRfid(RfidTransponder rfidTransponder)
		{
			return PmgtiRfidTagWrite(rfidTransponder);
		}

		/// <summary>
		/// Schreibt den unteren Teil des Anlagenschluessels im Klartext in den Sender
		/// Wird ein String mit l??ngerer L??nge als 4 ??bergeben, wird nur bis zum 4zigsten Zeichen geschrieben.
		/// </summary>
		/// <param name="anlagenSchluessel">L??nge 4 f??hrt zu den zwei niedrigwertigsten Bytes</param>
		/// <returns></returns>
		public static bool SetAnlagenschluesselLowPart(string anlagenSchluessel)
		{
			uint low;
			uint high;

			// The key is parsed once into its low and high parts, and only the low part is sent.
			// An invalid format throws before anything is written.
			if (!AnlagenschluesselHelper.TryConvertHexAnlagenschluesselTo2Ints(anlagenSchluessel, out low, out high))
			{
				throw new ArgumentException("Der Anlagenschluessel weist kein gültiges Format auf");
			}

			// The false flag selects the low part for PmgtiTxSetAnlage.
			return PmgtiTxSetAnlage(false, low);
		}

		/// <summary>
		/// Schreibt den oberen Teil des Anlagenschluessels im Klartext in den Sender
		/// Wird ein String mit l??ngerer L??nge als 4 ??bergeben, wird der Rest au??er acht gelassen und hier geschrieben wird
		/// der zweite 4-zeichen St??rng
		/// </summary>
		/// <param name="anlagenSchluessel">zweite 4-Zeichen-Teil wird als hochwertigste zwei Bytes an den Sender ??bergeben</param>
		/// <returns></returns>
		public static bool SetAnlagenschluesselHighPart(string anlagenSchluessel)
		{
			uint low;
			uint high;

			if (!AnlagenschluesselHelper.TryConvertHexAnlagenschluesselTo2Ints(anlagenSchluessel, out low, out high))
			{
				throw new ArgumentException("Der Anlagenschluessel weist kein gültiges Format auf");
			}

			// The true flag selects the high part.
			return PmgtiTxSetAnlage(true, high);
		}

		[StructLayout(LayoutKind.Sequential)]
		public class ReceiverTransmitter64
		{
			/// <summary>
			/// ByValArray with SizeConst 64 fixes the marshalled layout at exactly 64 inline
			/// entries.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = CHUNK_SIZE)]
			public ReceiverTransmitter[] Mappings = new ReceiverTransmitter[CHUNK_SIZE];
		}

		[StructLayout(LayoutKind.Sequential)]
		public class ReaderTransponder64
		{
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = CHUNK_SIZE)]
			public ReaderTransponder[] Mappings = new ReaderTransponder[CHUNK_SIZE];
		}

		public class Error
		{
			public uint ErrorCode { get; set; }

			public string ErrorDescription { get; set; }

			/// <summary>
			/// Zero is the only no-error code, matching Errors.NO_ERROR.
			/// </summary>
			public bool IsError
			{
				get { return ErrorCode != 0; }
			}
		}

		public class Status
		{
			public Statuus StatusCode { get; set; }

			public string StatusDescription { get; set; }

			public bool IsIdle
			{
				get { return StatusCode == Statuus.IDLE; }
			}
		}

		public class PmgtiErrorException : Exception
		{
			/// <summary>
			/// This is the managed error category, which can differ from the native number kept in
			/// the message text.
			/// </summary>
			private readonly Errors errorCode;

			public PmgtiErrorException(string s, Errors errorCode)
				: base(s)
			{
				this.errorCode = errorCode;
			}

			public Errors ErrorCode
			{
				get { return errorCode; }
			}
		}

		/// <summary>
		/// These values are cast directly from native error numbers, so they must keep their
		/// numeric values.
		/// </summary>
		public enum Errors
		{
			NO_ERROR = 0,
			TOO_MANY_PMGTIS = 1,
			NO_LICENCE = 2,
			COULD_NOT_OPEN_PMGTI = 3,
			CONNECTION_LOST = 4,
			ERROR_READING_TRANSMITTER = 5,
			ERROR_WRITING_TRANSMITTER = 6,
			ERROR_CHECKING = 7,
			ERROR_READING_EEPROM = 8,
			ERROR_WRITING_EEPROM = 9,
			USER_ABORT = 10,
			ERROR_CREATING_LOG_FILE = 11,
			RFID_NOT_SUPPORTED = 12,
			RFID_ERROR = 13,
			RFID_NO_TAG = 14,
			RFID_INVALID_TAG = 15
		}

		/// <summary>
		/// These values are cast directly from the native status number.
		/// </summary>
		public enum Statuus
		{
			IDLE = 0,
			WAITING_SYNC = 1,
			SENDING_BLOCK = 2,
			SENDING_COMMAND = 3,
			READING_DATA = 4,
			WRITING_DATA = 5
		}
	}
}
