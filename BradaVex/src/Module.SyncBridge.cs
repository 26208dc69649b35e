using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Act.Devices.Synchronization;

unsafe partial class Module
{
	const uint CP_UTF8 = 65001;

	[DllImport("msvcrt.dll")]
	[System.Security.SuppressUnmanagedCodeSecurity]
	public static extern unsafe void delete(void* p0);

	[DllImport("kernel32.dll")]
	[System.Security.SuppressUnmanagedCodeSecurity]
	public static extern unsafe int WideCharToMultiByte(uint p0, uint p1, ushort* p2, int p3, sbyte* p4, int p5, sbyte* p6, int* p7);

	[DllImport("msvcrt.dll")]
	[System.Security.SuppressUnmanagedCodeSecurity]
	public static extern unsafe void* @new(uint p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	public static extern unsafe int _DllMainCRTStartup(void* p0, uint p1, void* p2);

	[DllImport("kernel32.dll")]
	[System.Security.SuppressUnmanagedCodeSecurity]
	public static extern void Sleep(uint p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	public static extern unsafe int InterlockedExchange(int* p0, int p1);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	public static extern uint GetCurrentThreadId();

	[DllImport("msvcrt.dll")]
	[System.Security.SuppressUnmanagedCodeSecurity]
	public static extern unsafe uint strlen(sbyte* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	public static extern unsafe void __CxxUnregisterExceptionObject(void* p0, int p1);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	public static extern unsafe int __CxxRegisterExceptionObject(void* p0, void* p1);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	public static extern int __CxxQueryExceptionSize();

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	public static extern unsafe int __CxxDetectRethrow(void* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	public static extern unsafe int __CxxExceptionFilter(void* p0, void* p1, int p2, void* p3);

	/// <summary>
	/// Converts a .NET string into a null-terminated UTF-8 buffer.
	/// </summary>
	public static unsafe void SystemString_To_TCharArray(string pSource, sbyte* szDest, int iDestLength)
	{
		// A null source or destination leaves the destination untouched, so callers see whatever
		// the buffer held before.
		if (pSource != null && szDest != null)
		{
			int by;

			int iCopyLength = pSource.Length;
			// The work buffer holds iCopyLength UTF-16 units plus one terminator, so sz[by] at the
			// end is always in bounds because by never exceeds iCopyLength.
			ushort* sz = (ushort*)@new((uint)(iCopyLength * 2 + 2));

			by = 0;
			// At most iDestLength - 1 characters are copied, so a longer source is cut off; for a
			// 10-character source and iDestLength 4, three units are copied and then the terminator
			// is written at index 3.
			if (by < iDestLength - 1)
			{
				while (by < iCopyLength)
				{
					sz[by] = pSource[by];
					++by;

					if (by >= iDestLength - 1)
						break;
				}
			}

			// The terminator is required because the conversion below is given -1 as the length
			// and reads up to the first zero unit.
			sz[by] = 0;

			// A character can take up to four UTF-8 bytes, so the converted text can exceed
			// iDestLength even when the character count fits; then the call fails, and the last
			// character is dropped until the rest fits.
			while (WideCharToMultiByte(CP_UTF8, 0, sz, -1, szDest, iDestLength, null, null) == 0 && by > 0)
				sz[--by] = 0;

			delete(sz);

			// Forcing the last byte to zero keeps the destination terminated even when the
			// conversion stopped at the buffer limit.
			if (iDestLength > 0)
				szDest[iDestLength - 1] = 0;
		}
	}

	public static unsafe int DllMain(void* hModule, uint ul_reason_for_call, void* lpReserved)
	{
		return 1;
	}

	public static void DllEnsureInit()
	{
		__crt_dll_initialize();
	}

	public static void DllForceTerm()
	{
		__crt_dll_terminate();
	}

	/// <summary>
	/// Shuts down the synchronization API and frees the log path buffers.
	/// </summary>
	public static unsafe void Shutdown()
	{
		if (nogc_syncAPI != null)
		{
			// Every accessor reads a GCHandle from the int at offset 4 of nogc_syncAPI; this
			// layout and the 32-bit handle width must stay in step with whatever stores the handle
			// there.
			GCHandle gch = GCHandle.FromIntPtr(new IntPtr(*(int*)((byte*)nogc_syncAPI + 4)));
			// The log path buffers are freed only when the managed object is still reachable;
			// otherwise they are left allocated.
			if (gch.Target != null)
			{
				// Dispose of the managed memory
				((SellazaAct7SyncAPI)gch.Target).Shutdown();

				// Each pointer is reset to null after delete so that a second Shutdown call does
				// not free it twice.
				if (g_tcLogPath != null)
				{
					delete(g_tcLogPath);
					g_tcLogPath = null;
				}

				if (g_tcErrorLogPath != null)
				{
					delete(g_tcErrorLogPath);
					g_tcErrorLogPath = null;
				}
			}
		}
	}

	/// <summary>
	/// Begins synchronization.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	public static bool BeginSynchronization(sbyte* szSyncSetId)
	{
		// Every wrapper returns false when the sync object is missing, so false can mean either
		// "not initialised" or a failure reported by the managed call.
		bool bReturn = false;
		if (nogc_syncAPI != null)
		{
			GCHandle gch = GCHandle.FromIntPtr(new IntPtr(*(int*)((byte*)nogc_syncAPI + 4)));
			if (gch.Target != null)
			{
				// The set id is read as a null-terminated narrow string, so szSyncSetId must not
				// be null and must be terminated.
				bReturn = ((SellazaAct7SyncAPI)gch.Target).BeginSynchronization(new String(szSyncSetId));
			}
		}

		return bReturn;
	}

	/// <summary>
	/// Ends synchronization.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	public static bool EndSynchronization()
	{
		bool bReturn = false;
		if (nogc_syncAPI != null)
		{
			GCHandle gch = GCHandle.FromIntPtr(new IntPtr(*(int*)((byte*)nogc_syncAPI + 4)));
			if (gch.Target != null)
			{
				bReturn = ((SellazaAct7SyncAPI)gch.Target).EndSynchronization();
			}
		}

		return bReturn;
	}

	/// <summary>
	/// Fails entity receive.
	/// </summary>
	/// <param name="iFailType"></param>
	[return: MarshalAs(UnmanagedType.U1)]
	public static bool FailEntityReceive(int iFailType)
	{
		bool bReturn = false;
		if (nogc_syncAPI != null)
		{
			GCHandle gch = GCHandle.FromIntPtr(new IntPtr(*(int*)((byte*)nogc_syncAPI + 4)));
			if (gch.Target != null)
			{
				bReturn = ((SellazaAct7SyncAPI)gch.Target).FailEntityReceive(iFailType);
			}
		}

		return bReturn;
	}

	/// <summary>
	/// Gets the next field.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	public static unsafe bool GetNextField(SellazaAct7Field** ppField)
	{
		bool bReturn = false;
		if (nogc_syncAPI != null)
		{
			GCHandle gch = GCHandle.FromIntPtr(new IntPtr(*(int*)((byte*)nogc_syncAPI + 4)));
			if (gch.Target != null)
			{
				bReturn = ((SellazaAct7SyncAPI)gch.Target).GetNextField(ppField);
			}
		}

		return bReturn;
	}

	/// <summary>
	/// Frees the field.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	public static unsafe bool FreeField(SellazaAct7Field** ppField)
	{
		bool bReturn = false;
		if (nogc_syncAPI != null)
		{
			GCHandle gch = GCHandle.FromIntPtr(new IntPtr(*(int*)((byte*)nogc_syncAPI + 4)));
			if (gch.Target != null)
			{
				bReturn = ((SellazaAct7SyncAPI)gch.Target).FreeField(ppField);
			}
		}

		return bReturn;
	}

	/// <summary>
	/// Adds an entity.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	public static bool AddEntity(int eType)
	{
		bool bReturn = false;
		if (nogc_syncAPI != null)
		{
			GCHandle gch = GCHandle.FromIntPtr(new IntPtr(*(int*)((byte*)nogc_syncAPI + 4)));
			if (gch.Target != null)
			{
				bReturn = ((SellazaAct7SyncAPI)gch.Target).AddEntity(eType);
			}
		}

		return bReturn;
	}

	/// <summary>
	/// Enables you to edit a pre-sent entity.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	public static unsafe bool EditEntity(int eType, sbyte* szUniqueId)
	{
		bool bReturn = false;
		if (nogc_syncAPI != null)
		{
			GCHandle gch = GCHandle.FromIntPtr(new IntPtr(*(int*)((byte*)nogc_syncAPI + 4)));
			if (gch.Target != null)
			{
				// The unique id pointer is passed on unchanged; its reading is left to
				// SellazaAct7SyncAPI.
				bReturn = ((SellazaAct7SyncAPI)gch.Target).EditEntity(eType, szUniqueId);
			}
		}

		return bReturn;
	}

	/// <summary>
	/// Enables you to delete a pre-sent entity.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	public static bool DeleteEntity(int eType, sbyte* szUniqueId)
	{
		bool bReturn = false;
		if (nogc_syncAPI != null)
		{
			GCHandle gch = GCHandle.FromIntPtr(new IntPtr(*(int*)((byte*)nogc_syncAPI + 4)));
			if (gch.Target != null)
			{
				bReturn = ((SellazaAct7SyncAPI)gch.Target).DeleteEntity(eType, szUniqueId);
			}
		}

		return bReturn;
	}

	/// <summary>
	/// Updates the field.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	public static unsafe bool UpdateField(SellazaAct7Field* pField)
	{
		bool bReturn = false;
		if (nogc_syncAPI != null)
		{
			GCHandle gch = GCHandle.FromIntPtr(new IntPtr(*(int*)((byte*)nogc_syncAPI + 4)));
			if (gch.Target != null)
			{
				bReturn = ((SellazaAct7SyncAPI)gch.Target).UpdateField(pField);
			}
		}

		return bReturn;
	}

	/// <summary>
	/// Updates the entity.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	public static bool UpdateEntity()
	{
		bool bReturn = false;
		if (nogc_syncAPI != null)
		{
			GCHandle gch = GCHandle.FromIntPtr(new IntPtr(*(int*)((byte*)nogc_syncAPI + 4)));
			if (gch.Target != null)
			{
				bReturn = ((SellazaAct7SyncAPI)gch.Target).UpdateEntity();
			}
		}

		return bReturn;
	}

	/// <summary>
	/// Runs the synchronization test on a new API instance.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	public static bool SynchronizeTest()
	{
		// instantiate an object in .net
		new SellazaAct7SyncAPI().SynchronizeTest();
		// The result of SynchronizeTest is ignored and true is always returned; this uses a fresh
		// instance and never touches nogc_syncAPI.
		return true;
	}

	/// <summary>
	/// Checks whether the sending mode has completed.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	public static unsafe bool SendingIsDone()
	{
		bool bReturn = false;
		if (nogc_syncAPI != null)
		{
			GCHandle gch = GCHandle.FromIntPtr(new IntPtr(*(int*)((byte*)nogc_syncAPI + 4)));
			if (gch.Target != null)
			{
				bReturn = ((SellazaAct7SyncAPI)gch.Target).SendingIsDone();
			}
		}

		return bReturn;
	}

	/// <summary>
	/// Gets the field with the given name.
	/// </summary>
	public static unsafe SellazaAct7Field* GetField(sbyte* szFieldName)
	{
		// Null comes back both when the sync object is missing and when the managed call finds no
		// field.
		SellazaAct7Field* pField = null;
		if (nogc_syncAPI != null)
		{
			GCHandle gch = GCHandle.FromIntPtr(new IntPtr(*(int*)((byte*)nogc_syncAPI + 4)));
			if (gch.Target != null)
			{
				pField = ((SellazaAct7SyncAPI)gch.Target).GetField(new String(szFieldName));
			}
		}

		return pField;
	}

	/// <summary>
	/// Recreates the synchronize device.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	public static unsafe bool RecreateSyncDevice()
	{
		bool bReturn = false;
		if (nogc_syncAPI != null)
		{
			GCHandle gch = GCHandle.FromIntPtr(new IntPtr(*(int*)((byte*)nogc_syncAPI + 4)));
			if (gch.Target != null)
			{
				bReturn = ((SellazaAct7SyncAPI)gch.Target).RecreateSyncDevice();
			}
		}

		return bReturn;
	}

	/// <summary>
	/// Determines whether the ACT! database has changed.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	public static bool HasDatabaseChanged()
	{
		bool bReturn = false;
		if (nogc_syncAPI != null)
		{
			GCHandle gch = GCHandle.FromIntPtr(new IntPtr(*(int*)((byte*)nogc_syncAPI + 4)));
			if (gch.Target != null)
			{
				bReturn = ((SellazaAct7SyncAPI)gch.Target).HasDatabaseChanged();
			}
		}

		return bReturn;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	public static unsafe bool GetUserID(sbyte* szResult, int iLength)
	{
		bool bReturn = false;
		if (nogc_syncAPI != null)
		{
			GCHandle gch = GCHandle.FromIntPtr(new IntPtr(*(int*)((byte*)nogc_syncAPI + 4)));
			if (gch.Target != null)
			{
				string szTempResult = ((SellazaAct7SyncAPI)gch.Target).GetUserID();
				// A null user id leaves szResult untouched and returns false; an empty string
				// still counts as success.
				if (szTempResult != null)
				{
					SystemString_To_TCharArray(szTempResult, szResult, iLength);
					bReturn = true;
				}
			}
		}

		return bReturn;
	}

	/// <summary>
	/// Checks the expiration date.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	public static bool CheckExpirationDate()
	{
		bool bReturn = false;
		if (nogc_syncAPI != null)
		{
			GCHandle gch = GCHandle.FromIntPtr(new IntPtr(*(int*)((byte*)nogc_syncAPI + 4)));
			if (gch.Target != null)
			{
				bReturn = ((SellazaAct7SyncAPI)gch.Target).CheckExpirationDate();
			}
		}

		return bReturn;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	public static unsafe bool GetMyRecordID(sbyte* szResult, int iLength)
	{
		bool bReturn = false;
		if (nogc_syncAPI != null)
		{
			GCHandle gch = GCHandle.FromIntPtr(new IntPtr(*(int*)((byte*)nogc_syncAPI + 4)));
			if (gch.Target != null)
			{
				string szTempResult = ((SellazaAct7SyncAPI)gch.Target).GetMyRecordID();
				if (szTempResult != null)
				{
					SystemString_To_TCharArray(szTempResult, szResult, iLength);
					bReturn = true;
				}
			}
		}

		return bReturn;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	public static unsafe bool GetUserPreferenceBool(sbyte* szPreference, bool* bResult)
	{
		bool bReturn = false;
		if (nogc_syncAPI != null)
		{
			GCHandle gch = GCHandle.FromIntPtr(new IntPtr(*(int*)((byte*)nogc_syncAPI + 4)));
			// The output pointer is checked before bReturn is set, so a null bResult gives false
			// without calling the managed method.
			if (gch.Target != null && bResult != null)
			{
				// bReturn is set before the managed call, so if that call throws, nothing is
				// written to the output.
				bReturn = true;
				*bResult = DereferenceSyncAPI((GcRoot*)((byte*)nogc_syncAPI + 4)).
					GetUserPreferenceBool(new String(szPreference));
			}
		}

		return bReturn;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	public static unsafe bool GetUserPreferenceDouble(sbyte* szPreference, double* dResult)
	{
		bool bReturn = false;
		if (nogc_syncAPI != null)
		{
			GCHandle gch = GCHandle.FromIntPtr(new IntPtr(*(int*)((byte*)nogc_syncAPI + 4)));
			if (gch.Target != null && dResult != null)
			{
				bReturn = true;
				*dResult = DereferenceSyncAPI((GcRoot*)((byte*)nogc_syncAPI + 4)).
					GetUserPreferenceDouble(new String(szPreference));
			}
		}

		return bReturn;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	public static unsafe bool GetUserPreferenceInt(sbyte* szPreference, int* iResult)
	{
		bool bReturn = false;
		if (nogc_syncAPI != null)
		{
			GCHandle gch = GCHandle.FromIntPtr(new IntPtr(*(int*)((byte*)nogc_syncAPI + 4)));
			if (gch.Target != null && iResult != null)
			{
				bReturn = true;
				*iResult = DereferenceSyncAPI((GcRoot*)((byte*)nogc_syncAPI + 4)).
					GetUserPreferenceInt(new String(szPreference));
			}
		}

		return bReturn;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	public static unsafe bool GetUserPreferenceString(sbyte* szPreference, sbyte* szResult, int iLength)
	{
		bool bReturn = false;
		if (nogc_syncAPI != null)
		{
			GCHandle gch = GCHandle.FromIntPtr(new IntPtr(*(int*)((byte*)nogc_syncAPI + 4)));

			// szPreference is not checked; it has to be a valid null-terminated string.
			if (gch.Target != null && szResult != null)
			{
				bReturn = true;
				// A null preference string is passed to the converter, which then leaves szResult
				// as it was while this method still returns true.
				SystemString_To_TCharArray(DereferenceSyncAPI(
					(GcRoot*)((byte*)nogc_syncAPI + 4)).GetUserPreferenceString(new String(szPreference)),
					szResult, iLength);
			}
		}

		return bReturn;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	public static unsafe bool SetLastSyncTime(_SYSTEMTIME dtTime)
	{
		bool bReturn = false;
		if (nogc_syncAPI != null)
		{
			GCHandle gch = GCHandle.FromIntPtr(new IntPtr(*(int*)((byte*)nogc_syncAPI + 4)));
			if (gch.Target != null)
			{
				// The time is converted before the sync object is resolved, so a conversion
				// failure leaves the stored sync time unchanged.
				System.DateTime d = SYSTEMTIME_To_SystemDateTime(dtTime);
				((SellazaAct7SyncAPI)GCHandle.FromIntPtr(new IntPtr(*(int*)((byte*)nogc_syncAPI + 4))).Target).SetLastSyncTime(d);
				bReturn = true;
			}
		}

		return bReturn;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	public static unsafe bool GetLastACTError(sbyte* szResult, int iLength, int* iExceptionType)
	{
		// The exception type is reset first, so callers read 0 even when the buffer check below
		// fails.
		if (iExceptionType != null)
			*iExceptionType = 0;

		// A zero length returns false at once, before anything is written to the buffer.
		if (szResult != null && iLength != 0)
		{
			*szResult = 0;

			if (iExceptionType != null)
				*iExceptionType = g_iExceptionType;

			// g_tcLastError is read as a null-terminated narrow string, so it must point to valid
			// memory whenever this is called.
			SystemString_To_TCharArray(new String(g_tcLastError), szResult, iLength);
			return true;
		}
		return false;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	public static unsafe bool ClearLastACTError()
	{
		// Only the exception type is cleared; the text in g_tcLastError stays and is still
		// returned by GetLastACTError.
		g_iExceptionType = 0;
		return true;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	public static unsafe bool SetDOH([MarshalAs(UnmanagedType.U1)] bool bDoDOH)
	{
		bool bReturn = false;
		if (nogc_syncAPI != null)
		{
			GCHandle gch = GCHandle.FromIntPtr(new IntPtr(*(int*)((byte*)nogc_syncAPI + 4)));
			if (gch.Target != null)
			{
				((SellazaAct7SyncAPI)GCHandle.FromIntPtr(new IntPtr(*(int*)((byte*)nogc_syncAPI + 4))).Target).SetDOH(bDoDOH);
				bReturn = true;
			}
		}

		return bReturn;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	public static unsafe bool GetHistoryTypes(sbyte* szResult, int iLength)
	{
		bool bReturn = false;

		if (nogc_syncAPI != null)
		{
			GCHandle gch = GCHandle.FromIntPtr(new IntPtr(*(int*)((byte*)nogc_syncAPI + 4)));
			if (gch.Target != null)
			{
				// Unlike the other string getters, szResult is not checked here, so a null buffer
				// is silently ignored by the converter and true is still returned.
				SystemString_To_TCharArray(((SellazaAct7SyncAPI)GCHandle.FromIntPtr(
					new IntPtr(*(int*)((byte*)nogc_syncAPI + 4))).Target).GetHistoryTypes(), szResult, iLength);
				bReturn = true;
			}
		}

		return bReturn;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	public static unsafe bool GetSendMode(bool* bInSendMode)
	{
		bool bReturn = false;

		// The output is set to false first, so callers see "not sending" whenever the sync object
		// is missing.
		if (bInSendMode != null)
			*bInSendMode = false;

		if (nogc_syncAPI != null)
		{
			GCHandle gch = GCHandle.FromIntPtr(new IntPtr(*(int*)((byte*)nogc_syncAPI + 4)));
			if (gch.Target != null)
			{
				bool bTempSending = ((SellazaAct7SyncAPI)GCHandle.FromIntPtr(new IntPtr(*(int*)((byte*)nogc_syncAPI + 4))).Target).GetSendMode();

				// Assign locally
				if (bInSendMode != null)
					*bInSendMode = bTempSending;

				bReturn = true;
			}
		}
		return bReturn;
	}

	/// <summary>
	/// bp must point straight at the stored handle value, not at nogc_syncAPI; callers add the
	/// offset of 4 themselves.
	/// </summary>
	public static unsafe SellazaAct7SyncAPI ToSyncAPI(GcRoot* bp)
	{
		return (SellazaAct7SyncAPI)GCHandle.FromIntPtr(new IntPtr(*(int*)bp)).Target;
	}

	/// <summary>
	/// This does the same as ToSyncAPI and gives no null check, so a freed handle throws when it is
	/// resolved.
	/// </summary>
	public static unsafe SellazaAct7SyncAPI DereferenceSyncAPI(GcRoot* bp)
	{
		return (SellazaAct7SyncAPI)GCHandle.FromIntPtr(new IntPtr(*(int*)bp)).Target;
	}

	// The sync tool's hold on its session: a native block whose int at offset 4 holds the GCHandle of
	// the SellazaAct7SyncAPI (Initialize sets it).
	public static void* nogc_syncAPI;

	// The log files Initialize was given; an empty path leaves that log off.
	public static sbyte* g_tcLogPath;
	public static sbyte* g_tcErrorLogPath;

	// The message and kind of the last CRM failure, as GetLastACTError returns them.
	public static sbyte* g_tcLastError;
	public static int g_iExceptionType;

	/// <summary>
	/// The sync tool's first call: logs on to the database as the user and keeps the session, and the
	/// paths of the log and the error log, for the calls that follow. A second call replaces the
	/// session. Returns whether the log-on worked.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	public static unsafe bool Initialize(sbyte* szDatabase, sbyte* szUserName, sbyte* szPassword, sbyte* szLogPath, sbyte* szErrorLogPath)
	{
		if (nogc_syncAPI != null)
		{
			Shutdown();
			GCHandle.FromIntPtr(new IntPtr(*(int*)((byte*)nogc_syncAPI + 4))).Free();
		}
		else
			nogc_syncAPI = @new(8);

		g_tcLogPath = SystemString_To_NewTCharArray(new String(szLogPath));
		g_tcErrorLogPath = SystemString_To_NewTCharArray(new String(szErrorLogPath));

		SellazaAct7SyncAPI syncAPI = new SellazaAct7SyncAPI();
		*(int*)((byte*)nogc_syncAPI + 4) = (int)GCHandle.ToIntPtr(GCHandle.Alloc(syncAPI));
		return syncAPI.Initialize(new String(szDatabase), new String(szUserName), new String(szPassword));
	}

	/// <summary>
	/// A copy of the string in a new buffer from Module's new, for the caller to delete.
	/// </summary>
	public static unsafe sbyte* SystemString_To_NewTCharArray(string pSource)
	{
		// A UTF-16 unit takes at most three UTF-8 bytes.
		int iLength = pSource.Length * 3 + 1;
		sbyte* sz = (sbyte*)@new((uint)iLength);
		*sz = 0;
		SystemString_To_TCharArray(pSource, sz, iLength);
		return sz;
	}

	public static System.DateTime SYSTEMTIME_To_SystemDateTime(_SYSTEMTIME st)
	{
		return new System.DateTime(st.wYear, st.wMonth, st.wDay, st.wHour, st.wMinute, st.wSecond, st.wMilliseconds);
	}

	/// <summary>
	/// The C runtime's start for this module: sets up the module's globals.
	/// </summary>
	public static int __crt_dll_initialize()
	{
		if (g_tcLastError == null)
			g_tcLastError = SystemString_To_NewTCharArray(string.Empty);
		g_iExceptionType = 0;
		return 1;
	}

	/// <summary>
	/// The C runtime's end for this module: releases the module's globals.
	/// </summary>
	public static int __crt_dll_terminate()
	{
		delete(g_tcLastError);
		g_tcLastError = null;
		g_iExceptionType = 0;
		return 1;
	}
}
