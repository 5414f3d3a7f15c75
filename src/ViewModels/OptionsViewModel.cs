/*
 * Backs the options dialog. It wraps an OptionsModel, builds a child board-configuration view
 * model from its BoardModel, and lets the user pick any of the model's colours by property name.
 * SaveAsync asks the boards manager whether the chosen board passes CheckDeviceSecurity. If not,
 * it shows an error and returns false, refusing the save.
 */
using System.Threading.Tasks;
using System.Windows.Media;
using BraleLin.Models;
using BraleLin.Services.Interfaces;
using Catel;
using Catel.Data;
using Catel.MVVM;
using Catel.Services;

namespace BraleLin.ViewModels
{
    /// <summary>
    /// The options dialog. OK is refused, as in OptionsDialog, unless the chosen board passes the
    /// licence check.
    /// </summary>
    internal class OptionsViewModel : ViewModelBase
    {
        private readonly IColorDialogService _colorDialogService;
        private readonly SLBoardsManager _slBoardsManager;
        private readonly IMessageService _msgService;

        public OptionsViewModel(OptionsModel optionsModel, IColorDialogService colorDialogService,
            SLBoardsManager slBoardsManager, IMessageService msgService, IViewModelFactory vmFactory)
        {
            // Every dependency is checked before any field is set, so a null argument throws
            // before anything is assigned.
            Argument.IsNotNull(nameof(optionsModel), optionsModel);
            Argument.IsNotNull(nameof(colorDialogService), colorDialogService);
            Argument.IsNotNull(nameof(slBoardsManager), slBoardsManager);
            Argument.IsNotNull(nameof(msgService), msgService);
            Argument.IsNotNull(nameof(vmFactory), vmFactory);

            _colorDialogService = colorDialogService;
            _slBoardsManager = slBoardsManager;
            _msgService = msgService;
            OptionsModel = optionsModel;
            // Built once here and bound to the same BoardModel that SaveAsync later checks.
            BoardConfig = vmFactory.CreateViewModel<SLBoardConfigViewModel>(optionsModel.BoardModel);
            SelectColorCommand = new Command<string>(OnSelectColorExecute);
        }

        public override string Title => "Options";

        public static readonly PropertyData OptionsModelProperty = RegisterProperty(nameof(OptionsModel), typeof(OptionsModel));

        [Model]
        public OptionsModel OptionsModel
        {
            get { return GetValue<OptionsModel>(OptionsModelProperty); }
            private set { SetValue(OptionsModelProperty, value); }
        }

        public SLBoardConfigViewModel BoardConfig { get; }

        /// <summary>
        /// The parameter names the OptionsModel colour to pick, such as "RunStateColor".
        /// </summary>
        public Command<string> SelectColorCommand { get; private set; }

        private void OnSelectColorExecute(string colorName)
        {
            // The parameter must name a public Color property of OptionsModel, for example
            // 'RunStateColor'. Any other name gives a null property and an exception on the next
            // line.
            var property = typeof(OptionsModel).GetProperty(colorName);
            var color = (Color)property.GetValue(OptionsModel);
            // The property is written only when the dialog was confirmed; a cancel leaves the
            // model as it was.
            if (_colorDialogService.SelectColor(ref color))
            {
                property.SetValue(OptionsModel, color);
            }
        }

        protected override async Task<bool> SaveAsync()
        {
            var board = OptionsModel.BoardModel;
            // Both the board type and the target name feed the check.
            if (!_slBoardsManager.CheckDeviceSecurity(board.BoardType, board.TitleTargetName))
            {
                await _msgService.ShowAsync("There is no registration.", Title, MessageButton.OK, MessageImage.Error);
                return false;
            }
            return true;
        }
    }
}
