/*
 * Plays ready frames into a rectangular region of a title target by copying each frame into a slot
 * of the region's FIFO buffer and confirming it under a shot number. Initialize stores the target
 * and fade length. Start creates the region sized for five full frames, detects progressive or
 * interlaced output from the field timer shifts, and shows the region. PlayFrame then feeds
 * frames, Pause and Unpause freeze and resume relative to a remembered base shot, and Stop fades
 * the region out and releases it. Start has to run before PlayFrame and Pause, because they use
 * the region without a null check.
 */
using System;
using System.Threading;
using SLTitleHelperLib;
using TitlePluginsInterfaces.Interfaces;

namespace BraleLin.Players
{
	// Проигрывает анимацию в регионе.
	class SLRegionPlayer : IPlayer
	{
		/// <summary>
		/// Used both as the GetShotBuff wait and as the sleep after a failed buffer request.
		/// </summary>
		private static readonly int s_slRegionWaitTimeout = 20; // in ms
		/// <summary>
		/// Starting Z order; each failed show attempt in StartRegion raises it by one.
		/// </summary>
		private static readonly int s_regionMinZ = 156;
		private static readonly int s_regionCreationAttempt = 10;
		private static readonly int s_regionAlpha = 255;
		/// <summary>
		/// The region buffer holds this many full frames, so up to five frames can be queued ahead
		/// of display.
		/// </summary>
		private static readonly uint s_titleRegionFifoFramesCount = 5;
		private static readonly uint s_bytesPerPixel = 4;    // pixel = 32bpp = 4 bytes


		private readonly SLTOOLKITLib.SLResourceHolder _resourceHolder =
			new SLTOOLKITLib.SLResourceHolder();

		// Титр, на который будем писать
		private SLTitleTarget _titleTarget;
		private static readonly int s_fadeTimeoutDefault = 10; // in frames
		private int _fadeTimeout = s_fadeTimeoutDefault;
		// Регион в этом титре
		private ISLTitleRegion _titleRegion;
		private CTargetParams _targetParams;
		private bool _progressive;
		private bool _upperFieldFirst;
		// Номер последнего залитого кадра.
		private int _titleRegionFrame;
		// Смещение, учитывая создание/удаление.
		private int _baseGlobalRegionFrame;
		/// <summary>
		/// The region's current shot when the base point was taken; Pause adds the number of frames
		/// written since then to the global base shot.
		/// </summary>
		private int _baseRegionFrame;


		// Инициализация плеера
		public void Initialize(SLTitleTarget titleTarget, int fadeTimeout)
		{
			// The fade timeout is counted in frames and sets both the alpha fade length and the
			// extra deactivation delay in StopRegion.
			_titleTarget = titleTarget;
			_fadeTimeout = fadeTimeout;
		}

		public void Deinitialize()
		{
			_titleTarget = null;
			_fadeTimeout = s_fadeTimeoutDefault;
		}

		// Создание региона
		private void InitializeRegion()
		{
			if (_titleTarget == null)
			{
				throw new InvalidOperationException("Title target not set");
			}
			// Output is progressive when both field shifts are near zero; otherwise the field with
			// a near-zero shift goes first, e.g. an upper shift of 0 and a lower shift of 0.02
			// gives upper field first.
			_targetParams = _titleTarget.GetTargetParams();
			_progressive = _targetParams.m_LowerFieldTimerShift < 0.001 &&
						   _targetParams.m_UpperFieldTimerShift < 0.001;
			if (!_progressive)
			{
				_upperFieldFirst = _targetParams.m_UpperFieldTimerShift < 0.001;
			}
			// Example: a 1920x1080 target gives 1920*1080*5*4 = 41,472,000 bytes, enough for five
			// 32-bit frames; if the target is not an ISLTitleSurface the result is null and the
			// exception below is thrown.
			int regionTotalBufSize = _targetParams.m_DX * _targetParams.m_DY * 
                                     (int)s_titleRegionFifoFramesCount * 
                                     (int)s_bytesPerPixel;
			_titleRegion = (_titleTarget as ISLTitleSurface)?
                .CreateTitleRectRegion(_resourceHolder, 
                                       regionTotalBufSize, 
                                       regionTotalBufSize) as ISLTitleRegion;
			if (_titleRegion == null)
			{
				throw new InvalidOperationException("Unable to create title region");
			}
		}
		private void DeinitializeRegion()
		{
			_titleRegion = null;
		}
		/// <summary>
		/// Reads the region's current and global shot counters so Pause and Unpause can place the
		/// region relative to them; it also moves the write counter to the region's current shot.
		/// </summary>
		private void RememberBasePoint()
		{
			CRegionInfo regionInfo;
			_titleRegion.GetParameters(out regionInfo);
			_baseRegionFrame = regionInfo.CurrShot;
			_titleRegionFrame = regionInfo.CurrShot;
			_baseGlobalRegionFrame = regionInfo.GlobalShot;
		}
		// Начинает показ (сразу)
		private void StartRegion(ISLTitleRegion titleRegion, SLTitleTarget titleTarget)
		{
			if ((titleRegion != null) && (titleTarget != null))
			{
				// Only position, alpha, last-half-shot, current shot and Z order are applied from
				// regionInfo.
				CSLTitleRegionPlacementFlds titleRegionParamsFlags =
					CSLTitleRegionPlacementFlds.SLTRG_XYPosition |
					CSLTitleRegionPlacementFlds.SLTRG_Alfa |
					CSLTitleRegionPlacementFlds.SLTRG_ShowLastHalfShot | CSLTitleRegionPlacementFlds.SLTRG_CurrShot |
					CSLTitleRegionPlacementFlds.SLTRG_ZOrder;
				CSLTitleRegionPlacementFlds
					setTitleRegionParamsFlags = CSLTitleRegionPlacementFlds.SLTRG_All;
				CTargetParams targetParams = titleTarget.GetTargetParams();
				CRegionInfo regionInfo = new CRegionInfo();
				regionInfo.x0 = 0;
				regionInfo.y0 = 0;
				regionInfo.x1 = regionInfo.x0 + targetParams.m_DX;
				regionInfo.y1 = regionInfo.y0 + targetParams.m_DY;
				regionInfo.z = s_regionMinZ;
				regionInfo.alfa = s_regionAlpha;
				regionInfo.ShowLastHalfShot = 1;
				regionInfo.CurrShot = 0;
				int tryCounter;
				// Each failed attempt retries one Z level higher, so with a minimum of 156 and 10
				// attempts the last try uses Z 165; exhausting all attempts throws.
				for (tryCounter = 0;
					tryCounter < s_regionCreationAttempt;
					++tryCounter)
				{
					try
					{
						titleRegion.SetParameters(titleRegionParamsFlags,
												  out setTitleRegionParamsFlags,
												  ref regionInfo);
						Thread.Sleep(50);
						titleRegion.SetActive(1, 1, 0);
					}
					catch
					{
						++regionInfo.z;
						continue;
					}
					break;
				}
				if (tryCounter == s_regionCreationAttempt)
				{
					throw new InvalidOperationException("Unable to show title region");
				}
			}
		}
		// Закрывает регион
		private void StopRegion(ISLTitleRegion titleRegion, SLTitleTarget titleTarget)
		{
			if ((titleRegion != null) && (titleTarget != null))
			{
				uint uiSinceStart = 0;
				uint uiUntilFinish = 0;
				CSLTitleRegionPlacementFlds titleRegionParamsFlags =
					CSLTitleRegionPlacementFlds.SLTRG_Alfa |
					CSLTitleRegionPlacementFlds.SLTRG_ToAlfa |
					CSLTitleRegionPlacementFlds.SLTRG_ZOrder;
				CSLTitleRegionPlacementFlds setTitleRegionParamsFlags =
					CSLTitleRegionPlacementFlds.SLTRG_All;
				CRegionInfo regionInfo;
				titleRegion.GetParameters(out regionInfo);
				// Fades alpha to 0 over the fade timeout starting at the current shot, e.g. from
				// shot 100 with a timeout of 10 the region is transparent by shot 110.
				regionInfo.FromAlfaShot = regionInfo.CurrShot;
				regionInfo.ToAlfaShot = regionInfo.CurrShot + _fadeTimeout;
				regionInfo.ToAlfa = 0;
				titleRegion.SetParameters(titleRegionParamsFlags,
										  out setTitleRegionParamsFlags,
										  ref regionInfo);
				ISLTitleTargetTimes titleTargetTimes = titleTarget as ISLTitleTargetTimes;
				// If the target does not expose its times, uiUntilFinish stays 0 and the
				// deactivation argument is just the fade timeout plus one.
				titleTargetTimes?.GetTargetTimes(out uiUntilFinish, out uiSinceStart);
				titleRegion.SetActive(0, 0, (int)uiUntilFinish + _fadeTimeout + 1);
			}
		}
		// Закрывает регион
		private void StopRegionAtFrame(ISLTitleRegion titleRegion, int atFrame)
		{
			if (titleRegion != null)
			{
				titleRegion.SetActive(0, 0, atFrame);
			}
		}
		// Записывает кадр: кидает его в fifo-регион
		// Если в кадр и в регион помещаются целиком
		// Царапаются те строки кадра, которых нет в регионе
		// И в кадр записываются только те строки, что видны в регионе

		// Перед записью 1-го кадра фиксирует в базовой позиции
		// Возвращает false, если нужно отменить анимацию
		private unsafe bool AddProgressiveFrame(
			uint width,
			uint height,
			uint bpp,
			byte[] pReadyBuffer,
			CancellationToken ct)
		{
			uint uiBuffSize;
			uint uiRegionTotalBufSize =
				(uint)(_targetParams.m_DX * _targetParams.m_DY) * s_bytesPerPixel;
			IntPtr regionBuffPtr = IntPtr.Zero;
			// Polls for a free one-frame slot: an exception, a wrong size or a null pointer counts
			// as not ready, and cancellation is checked after every try, returning false before
			// anything is copied.
			do
			{
				try
				{
					// GetShotBuff writes the slot address into regionBuffPtr through a pointer to
					// that local.
					_titleRegion.GetShotBuff
					(uiRegionTotalBufSize,
					 uiRegionTotalBufSize,
					 new IntPtr(&regionBuffPtr),
					 out uiBuffSize,
					 s_slRegionWaitTimeout);
				}
				catch (Exception)
				{
					Thread.Sleep(s_slRegionWaitTimeout);
					uiBuffSize = 0;
				}
				if (ct.IsCancellationRequested)
				{
					return false;
				}
			}
			while ((uiRegionTotalBufSize != uiBuffSize) ||
				   regionBuffPtr == IntPtr.Zero);
			fixed (byte* readyBuffer = pReadyBuffer)
			{
				// Destination stride is the target width in bytes and source stride is width*bpp;
				// line bytes and line count are clamped to the smaller of frame and target, e.g. a
				// 2000x1200 frame into a 1920x1080 target copies 1080 lines of 7680 bytes.
				uint uiDestinationDelta =
					(uint)_targetParams.m_DX * s_bytesPerPixel;
				uint uiSourceDelta = width * bpp;
				int iLineBytes =
					((long)width < _targetParams.m_DX ? (int)width : _targetParams.m_DX) *
					(int)s_bytesPerPixel;
				uint uiLineCount =
					(uint)((long)height < _targetParams.m_DY
						   ? (int)height
						   : _targetParams.m_DY);
				byte* pDest = (byte*)regionBuffPtr.ToPointer();
				MathHelper.CopyPart(iLineBytes,
									(int)uiLineCount,
									pDest,
									(int)uiDestinationDelta,
									readyBuffer,
									(int)uiSourceDelta);
			}
			//  0 - is first frame
			if (_titleRegionFrame == 0)
			{
				RememberBasePoint();
			}
			// Записать в кадр из очереди
			CTitleShotInfo titleShotInfo = new CTitleShotInfo();
			titleShotInfo.DataType = CTitleShotDataType.TitleShotDataType_BGRA;
			// The shot number comes from the write counter, which advances by one for each
			// confirmed frame.
			titleShotInfo.ShotNumber = _titleRegionFrame++;
			titleShotInfo.dx = _targetParams.m_DX;
			titleShotInfo.dy = _targetParams.m_DY;
			_titleRegion.ConfirmShotSize(0, uiRegionTotalBufSize, ref titleShotInfo);
			return true;
		}
		/// <summary>
		/// Uses the same slot polling and confirmation as AddProgressiveFrame, but builds one frame
		/// from two field buffers; on cancellation it returns without writing or confirming
		/// anything.
		/// </summary>
		private unsafe void AddInterlacedFrame(
			uint width,
			uint height,
			uint bpp,
			byte[] pReadyBufferUp,
			byte[] pReadyBufferDown,
			CancellationToken ct)
		{
			uint uiBuffSize;
			uint uiRegionTotalBufSize =
				(uint)(_targetParams.m_DX * _targetParams.m_DY) * s_bytesPerPixel;
			IntPtr regionBuffPtr = IntPtr.Zero;
			do
			{
				try
				{
					_titleRegion.GetShotBuff
					(uiRegionTotalBufSize,
					 uiRegionTotalBufSize,
					 new IntPtr(&regionBuffPtr),
					 out uiBuffSize,
					 s_slRegionWaitTimeout);
				}
				catch (Exception)
				{
					Thread.Sleep(s_slRegionWaitTimeout);
					uiBuffSize = 0;
				}
				if (ct.IsCancellationRequested)
				{
					return;
				}
			}
			while ((uiRegionTotalBufSize != uiBuffSize) ||
				   regionBuffPtr == IntPtr.Zero);
			fixed (byte* readyBufferUp = pReadyBufferUp, readyBufferDown = pReadyBufferDown)
			{
				uint uiDestinationDelta =
					(uint)_targetParams.m_DX * s_bytesPerPixel;
				uint uiSourceDelta = width * bpp;
				int iLineBytes =
					((long)width < _targetParams.m_DX ? (int)width : _targetParams.m_DX) *
					(int)s_bytesPerPixel;
				uint uiLineCount =
					(uint)((long)height < _targetParams.m_DY
						   ? (int)height
						   : _targetParams.m_DY);
				byte* pDest = (byte*)regionBuffPtr.ToPointer();
				// Both Filter121 calls write into the same slot, first with the field that goes
				// first and true, then with the other field and false, so both fields end up in
				// one confirmed frame.
				MathHelper.Filter121(iLineBytes,
									 (int)uiLineCount,
									 pDest,
									 (int)uiDestinationDelta,
									 readyBufferUp,
									 (int)uiSourceDelta,
									 true);
				MathHelper.Filter121(iLineBytes,
									 (int)uiLineCount,
									 pDest,
									 (int)uiDestinationDelta,
									 readyBufferDown,
									 (int)uiSourceDelta,
									 false);
			}
			//  0 - is first frame
			if (_titleRegionFrame == 0)
			{
				RememberBasePoint();
			}
			// Записать в кадр из очереди
			CTitleShotInfo titleShotInfo = new CTitleShotInfo();
			titleShotInfo.DataType = CTitleShotDataType.TitleShotDataType_BGRA;
			titleShotInfo.ShotNumber = _titleRegionFrame++;
			titleShotInfo.dx = _targetParams.m_DX;
			titleShotInfo.dy = _targetParams.m_DY;
			_titleRegion.ConfirmShotSize(0, uiRegionTotalBufSize, ref titleShotInfo);
		}

		public void PlayFrame(uint width,
							  uint height,
							  uint bpp,
							  byte[] pReadyBuffer1,
							  byte[] pReadyBuffer2,
							  CancellationToken ct)
		{
			// Progressive output queues the two buffers as two consecutive frames and skips the
			// second if the first was cancelled; interlaced output merges them into one frame,
			// with the first field passed first.
			if (_progressive)
			{
				if (AddProgressiveFrame(width, height, bpp, pReadyBuffer1, ct))
				{
					AddProgressiveFrame(width, height, bpp, pReadyBuffer2, ct);
				}
			}
			else if (_upperFieldFirst)
			{
				AddInterlacedFrame(width, height, bpp, pReadyBuffer1, pReadyBuffer2, ct);
			}
			else
			{
				AddInterlacedFrame(width, height, bpp, pReadyBuffer2, pReadyBuffer1, ct);
			}
		}
		public void Start()
		{
			InitializeRegion();
			// Resetting the counter to 0 makes the first written frame take the base point.
			_titleRegionFrame = 0;
			_baseGlobalRegionFrame = 0;
			StartRegion(_titleRegion, _titleTarget);
		}
		public void Pause()
		{
			// Freezes at the base global shot plus the frames written since the base, e.g. base
			// global 500, base region 3 and counter 10 give 507.
			_titleRegion.SetActive(1, 0, _baseGlobalRegionFrame + (_titleRegionFrame - _baseRegionFrame));
		}
		public void Unpause()
		{
			// Nothing happens if there is no region or the target does not expose its times;
			// otherwise the base point is re-read and the region is resumed from the new global
			// base shot.
			if (_titleRegion == null)
			{
				return;
			}
			ISLTitleTargetTimes titleTargetTimes = _titleTarget as ISLTitleTargetTimes;
			if (titleTargetTimes != null)
			{
				uint uiSinceStart, uiUntilFinish;
				titleTargetTimes.GetTargetTimes(out uiUntilFinish, out uiSinceStart);
				RememberBasePoint();
				_titleRegion.SetActive(1, 1, _baseGlobalRegionFrame);
			}
		}
		public void Stop()
		{
			// The fade is requested before the region reference is dropped; a second Stop finds a
			// null region and does nothing.
			StopRegion(_titleRegion, _titleTarget);
			DeinitializeRegion();
		}
	}
}
