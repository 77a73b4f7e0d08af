// The host's part: the objects of loginScene, wired as its scripts expect.
using UnityEngine;

namespace GameStart
{
    public static partial class Scenes
    {
        static void LoginScene()
        {
            // All managers share one object, and Register is handed the same ConnectionCore and
            // Login instances that the buttons below call into.
            var managers = Node("Managers");
            With<LocalizationManager>(managers);
            With<StartupManager>(managers, s => s.IsLoginMenu = true);
            var connection = With<ConnectionCore>(managers);
            var login = With<Login>(managers);
            var register = With<Register>(managers, r => { r.connection = connection; r.loginModel = login; });

            var canvas = Canvas("LoginCanvas").transform;
            Localized("LoginLabel", canvas, "login_label");
            // The created controls are stored on Login, so it holds the same objects the player
            // edits.
            login.LoginFieldText = Field("LoginFieldText", canvas, login.SetLogin);
            Localized("PasswordLabel", canvas, "password_label");
            login.PassFieldText = Field("PassFieldText", canvas, login.SetPassword);
            login.RememberMe = Toggle("RememberMe", canvas, login.SetSaveInfo, "remember_me");
            Button("StartLogin", canvas, login.StartLogin, "login_button");
            Button("StartRegister", canvas, register.StartRegister, "register_button");
            Button("StartRecovery", canvas, register.StartRecovery, "recovery_button");
            Button("EnterMenuFromLogin", canvas, connection.EnterMenuFromLogin, "menu_button");
            Button("Quit", canvas, connection.Quit, "quit_button");
            // The connection message and the load screen start inactive, under the login canvas.
            login.ConnectionMessage = Node("ConnectionMessage", canvas, false);
            login.ConnectionMessageText = Label("ConnectionMessageText", login.ConnectionMessage.transform);
            login.Connection = connection;
            connection.LoadScreen = Node("LoadScreen", canvas, false);
            Localized("LoadScreenText", connection.LoadScreen.transform, "loading");

            // The hero canvas is built before the LoadSetter button because that button calls into
            // SelectHero. ConnectionCore and SelectHero share the same canvas and load screen.
            var heroCanvas = Canvas("SelectHeroCanvas", false);
            var selectHero = With<SelectHero>(heroCanvas.gameObject, s =>
            {
                s.SelectHeroCanvas = heroCanvas;
                s.connectionCore = connection;
                s.LoadScreen = connection.LoadScreen;
            });
            connection.SelectHeroCanvas = heroCanvas;
            Button("LoadSetter", canvas, selectHero.LoadSetter, "play_button");
            // The select button always picks "pudge".
            Button("Select", heroCanvas.transform, () => selectHero.Select("pudge"), "select_hero");

            // DefaultConnection gets the same Login instance that the buttons use.
            With<DefaultConnection>(Node("DefaultConnection"), d => d.loginModel = login);
        }
    }
}
