/*
 * Passes the configured FIFO size and the shared FIFO pool to an animator on initialization, and
 * deinitializes it later. Both calls do nothing when the animator is null, and the constructor
 * rejects null dependencies through Catel's argument check.
 */
using TitlePluginsInterfaces;
using TitlePluginsInterfaces.Interfaces;

namespace BraleLin.Models
{
	class AnimatorInitializer
	{
		private FifoPool _fifoPool;
		private OptionsModel _optionsModel;

		public AnimatorInitializer(FifoPool fifoPool, OptionsModel optionsModel)
		{
			Catel.Argument.IsNotNull(nameof(fifoPool), fifoPool);
			Catel.Argument.IsNotNull(nameof(optionsModel), optionsModel);

			_fifoPool = fifoPool;
			_optionsModel = optionsModel;
		}

		public void InitializeAnimator(IAnimator animator, int processorsNum)
		{
			if (animator != null)
			{
				animator.Initialize(processorsNum, _optionsModel.FifoSize, _fifoPool);
			}
		}

		public void DeinitializeAnimator(IAnimator animator)
		{
			if (animator != null)
			{
				animator.Deinitialize();
			}
		}
	}
}
