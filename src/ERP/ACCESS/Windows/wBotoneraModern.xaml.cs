/*
 * Drives a full-screen keypad where a person types a numeric student code and confirms it to log
 * an entry. Window_Loaded builds the display and every key in code. All keys end in btn_PRESS, and
 * so do the physical Enter and Escape keys, through Window_KeyDown_wBotoneraModerna. A confirmed
 * code is looked up and its access registered, then a sound and an optional notice show whether
 * money is pending, and the student's photo appears. A background thread running hideFotoDelegate
 * then hides the photo through hideFotoInvoker once espera milliseconds pass or another key is
 * pressed; the two threads coordinate through hideFoto, momentoUltimoLog and espera.
 */
using System;
using System.Collections.Generic;
using System.Media;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ERP.CEED.Clase;
using xCore;
using System.Windows.Threading;

namespace ERP.ACCESS.Windows
{
    /// <summary>
    /// Lógica de interacción para wBotoneraModern.xaml
    /// </summary>
    public partial class wBotoneraModern : Window
    {
        /// <summary>
        /// Every grid column except those named separador gets this width, and every row gets this
        /// height, so the keys are 130-unit squares.
        /// </summary>
        GridLength anchoBoton = new GridLength(130);
        GridLength altoBoton = new GridLength(130);

        /// <summary>
        /// Display for the typed code. Because it is a PasswordBox the digits show masked, and its
        /// Password is the value btn_PRESS edits and parses.
        /// </summary>
        PasswordBox visor = new PasswordBox();
        /// <summary>
        /// Scratch references reused for each key and frame as they are built; after loading they
        /// hold only the last ones.
        /// </summary>
        Button boton;
        Border borde;

        cuAlumno alumno;
        Thread threadHideFoto;
        /// <summary>
        /// Set true by every key press, and by the hide thread when its wait ends; cleared only
        /// after a successful entry shows a photo. The hide thread stops waiting once it is true.
        /// </summary>
        private Boolean hideFoto;
        /// <summary>
        /// Time of the last successful entry; the hide thread waits until this time plus espera has
        /// passed.
        /// </summary>
        private DateTime momentoUltimoLog;
        /// <summary>
        /// Photo display time in milliseconds: 3000 normally, 5000 when the student has an amount
        /// pending.
        /// </summary>
        int espera = 3000;

        public wBotoneraModern()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.gridMain.Background = System.Windows.Media.Brushes.Black;

            // A transparent caret keeps the text cursor from showing in the masked display.
            visor.CaretBrush = System.Windows.Media.Brushes.Transparent;
            visor.Name = "visor";
            visor.HorizontalAlignment = HorizontalAlignment.Right;
            visor.Background = System.Windows.Media.Brushes.White;            
            visor.FontSize = 70;
            visor.Margin = new Thickness(15);
            
                borde = new Border();
                borde.CornerRadius = new CornerRadius(26,0,26, 0);
                borde.BorderBrush = System.Windows.Media.Brushes.Gray;
                borde.BorderThickness = new Thickness(10);
                borde.Margin = new Thickness(5);
            
            // The display spans columns 0 to 2 of row 0, and its frame goes in the same cells;
            // because the frame is added after the display, it draws over it.
            Grid.SetRow(visor, 0);
            Grid.SetColumn(visor, 0);
            Grid.SetColumnSpan(visor, 3);

            Grid.SetRow(borde, 0);
            Grid.SetColumn(borde, 0);
            Grid.SetColumnSpan(borde, 3);

            this.gridBotonera.Children.Add(visor);
            this.gridBotonera.Children.Add(borde);


            // Backspace key at row 0, column 3. btn_PRESS picks non-digit keys by Name, so the
            // Name must stay backSpace; the content C does not parse as a number, which sends it
            // to that switch.
            boton = new Button();
            boton.Content = "C";
            boton.Name = "backSpace";
            boton.Margin = new Thickness(5);
            boton.FontSize = 50;        
            boton.BorderThickness = new Thickness(0);
            boton.BorderBrush = System.Windows.Media.Brushes.Transparent;
            boton.Margin = new Thickness(13);
            
                borde = new Border();
                borde.CornerRadius = new CornerRadius(26, 0, 26, 0);
                borde.BorderBrush = System.Windows.Media.Brushes.Gray;
                borde.BorderThickness = new Thickness(10);
                borde.Margin = new Thickness(5);

                borde = new Border();
                borde.CornerRadius = new CornerRadius(26, 0, 26, 0);
                borde.BorderBrush = System.Windows.Media.Brushes.Gray;
                borde.BorderThickness = new Thickness(10);
                borde.Margin = new Thickness(5);
                
            Grid.SetRow(boton, 0);
            Grid.SetColumn(boton, 3);
            Grid.SetRow(borde, 0);
            Grid.SetColumn(borde, 3);            
            boton.Click += btn_PRESS;
            this.gridBotonera.Children.Add(boton);
            this.gridBotonera.Children.Add(borde); 


            // Cancel key at row 1, column 3, matched in btn_PRESS by the name cancel.
            boton = new Button();
            boton.Content = "Cancel";
            boton.Name = "cancel";
            boton.Margin = new Thickness(5);
            boton.FontSize = 20;
            boton.BorderThickness = new Thickness(0);
            boton.BorderBrush = System.Windows.Media.Brushes.Transparent;
            boton.Margin = new Thickness(13);

                borde = new Border();
                borde.CornerRadius = new CornerRadius(26, 0, 26, 0);
                borde.BorderBrush = System.Windows.Media.Brushes.Gray;
                borde.BorderThickness = new Thickness(10);
                borde.Margin = new Thickness(5);

                borde = new Border();
                borde.CornerRadius = new CornerRadius(26, 0, 26, 0);
                borde.BorderBrush = System.Windows.Media.Brushes.Gray;
                borde.BorderThickness = new Thickness(10);
                borde.Margin = new Thickness(5);
            
            Grid.SetRow(boton, 1);
            Grid.SetColumn(boton, 3);
            Grid.SetRow(borde, 1);
            Grid.SetColumn(borde, 3);
            boton.Click += btn_PRESS;
            this.gridBotonera.Children.Add(boton);
            this.gridBotonera.Children.Add(borde);

            // Enter key in column 3, spanning rows 2 and 3, matched in btn_PRESS by the name
            // enter.
            boton = new Button();
            boton.Content = "↵";
            boton.Name = "enter";
            boton.Margin = new Thickness(5);
            boton.FontSize = 50;
            boton.BorderThickness = new Thickness(0);
            boton.BorderBrush = System.Windows.Media.Brushes.Transparent;
            boton.Margin = new Thickness(13);

                borde = new Border();
                borde.CornerRadius = new CornerRadius(26, 0, 26, 0);
                borde.BorderBrush = System.Windows.Media.Brushes.Gray;
                borde.BorderThickness = new Thickness(10);
                borde.Margin = new Thickness(5);

                borde = new Border();
                borde.CornerRadius = new CornerRadius(26, 0, 26, 0);
                borde.BorderBrush = System.Windows.Media.Brushes.Gray;
                borde.BorderThickness = new Thickness(10);
                borde.Margin = new Thickness(5);
            
            Grid.SetRow(boton, 2);
            Grid.SetColumn(boton, 3);
            Grid.SetRowSpan(boton, 2);

            Grid.SetRow(borde, 2);
            Grid.SetColumn(borde, 3);
            Grid.SetRowSpan(borde, 2);
            boton.Click += btn_PRESS;
            this.gridBotonera.Children.Add(boton);
            this.gridBotonera.Children.Add(borde);

            // Row and column sizes are applied after the fixed keys have been added.
            foreach (ColumnDefinition cdef in gridBotonera.ColumnDefinitions) {
                if (cdef.Name != "separador") cdef.Width = anchoBoton;}
            
            foreach (RowDefinition rdef in gridBotonera.RowDefinitions) {
                rdef.Height = altoBoton;}

            stackBotonera.VerticalAlignment = VerticalAlignment.Center;
            stackBotonera.HorizontalAlignment = HorizontalAlignment.Center;

            int fil = 0;
            int col = 0;

            // Lays out the digit keys like a phone pad: the switch puts 1-3 in grid row 1, 4-6 in
            // row 2, 7-9 in row 3 and 0 in row 4 of the middle column, with fil + 1 skipping the
            // display row. For example, i = 5 gives fil 1 and col 1, so grid row 2, column 1.
            for (int i = 0; i <= 9; i++)
            {
                boton = new Button();
                boton.Name = "btn_" + i.ToString();
                // Content holds the int itself; btn_PRESS turns it back into a digit with ToString
                // and int.TryParse.
                boton.Content = i;
                boton.Margin = new Thickness(5);
                boton.FontSize = 50;
                boton.BorderThickness = new Thickness(0);
                boton.BorderBrush = System.Windows.Media.Brushes.Transparent;
                boton.Margin = new Thickness(14);

                    borde = new Border();
                    borde.CornerRadius = new CornerRadius(26, 0, 26, 0);
                    borde.BorderBrush = System.Windows.Media.Brushes.Gray;
                    borde.BorderThickness = new Thickness(10);
                    borde.Margin = new Thickness(5);

                switch (i)
                {
                    case 1:
                        fil = 0;
                        col = 0;
                        break;
                    case 2:
                        fil = 0;
                        col = 1;
                        break;
                    case 3:
                        fil = 0;
                        col = 2;
                        break;
                    case 4:
                        fil = 1;
                        col = 0;
                        break;
                    case 5:
                        fil = 1;
                        col = 1;
                        break;
                    case 6:
                        fil = 1;
                        col = 2;
                        break;
                    case 7:
                        fil = 2;
                        col = 0;
                        break;
                    case 8:
                        fil = 2;
                        col = 1;
                        break;
                    case 9:
                        fil = 2;
                        col = 2;
                        break;
                    case 0:
                        fil = 3;
                        col = 1;
                        break;
                }
                Grid.SetRow(boton, fil + 1);
                Grid.SetColumn(boton, col);
                Grid.SetRow(borde, fil + 1);
                Grid.SetColumn(borde, col);
                boton.Click += btn_PRESS;
                this.gridBotonera.Children.Add(boton);
                this.gridBotonera.Children.Add(borde);
            }

            // Focus goes to the display so keyboard input reaches it once the window is maximized.
            this.WindowState = WindowState.Maximized;
            visor.Focus();
        }

        /// <summary>
        /// Handles every keypad key. A Content that parses as an int is a digit and is appended to
        /// the display; anything else is chosen by the button's Name, and unknown names do nothing.
        /// </summary>
        private void btn_PRESS(object sender, RoutedEventArgs e)
        {
            Button btn = (Button)sender;
            String txt = btn.Content.ToString();
            // Any key ends a pending photo wait: the hide thread leaves its loop at its next 200
            // ms check and hides the photo.
            hideFoto = true;
            int numero;
            long numAlumno;

            if (int.TryParse(txt, out numero))
            {
                visor.Password = visor.Password + btn.Content?.ToString();
                // Pitch rises with the digit: 233 + 30 × digit Hz for 80 ms, so 0 gives 233 Hz and
                // 9 gives 503 Hz.
                Console.Beep(233 + numero*30, 80);
            }
            else
            {
                switch (btn.Name)
                {
                    case "backSpace":
                        // Backspace on an empty display only plays a warning sound.
                        if (visor.Password.Length > 0)
                        {
                            visor.Password = visor.Password.Remove(visor.Password.Length - 1, 1);
                            Console.Beep(210, 100);
                        }
                        else SystemSounds.Exclamation.Play();
                        break;
                    case "cancel":
                        SystemSounds.Hand.Play();
                        visor.Password = "";
                        break;
                    case "enter":
                        // Enter needs a non-blank entry that parses as a long; otherwise only an
                        // error sound plays. So the exit-code comparison further down is reached
                        // only for a numeric entry that matches no student.
                        if (visor.Password.Trim() != "" && long.TryParse(visor.Password, out numAlumno))
                        {
                            // A null result means no student has this number.
                            alumno = cuAlumno.Buscar(numAlumno);
                            if (alumno != null)
                            {
                                // Only a successful registration leads to the sound, notice and
                                // photo. A failure keeps the typed code on screen and plays an
                                // error sound.
                                uRetorno ret = alumno.registrarAcceso();
                                if (ret.Correcto)
                                {
                                    ERP.CEED.Clase.Maestros.cAlumnoCobroCargo alumnoCobroCargo = new ERP.CEED.Clase.Maestros.cAlumnoCobroCargo();
                                    // Computes the student's pending amount, passing the number of
                                    // days in the current month (for example 30 in a 30-day
                                    // month); the result is read back from importeHaber.
                                    alumnoCobroCargo.calcularTotalPendienteDeCobro(numAlumno, DateTime.DaysInMonth(DateTime.Today.Year, DateTime.Today.Month));

                                    // A positive pending amount plays the buzz sound, asks the
                                    // student to go to administration and keeps the photo for 5000
                                    // ms. Otherwise the gong plays and the wait is 3000 ms. Both
                                    // sounds load from the Sounds folder under RutaSistema.
                                    if (alumnoCobroCargo.importeHaber > 0)
                                    {
                                        System.Media.SoundPlayer player = new System.Media.SoundPlayer(uSistema.coreConfig.RutaSistema + @"/Sounds/BUZZ.WAV");
                                        player.Play();
                                        this.Anuncio.Text = "Por favor pase por administración";
                                        espera = 5000;
                                    }
                                    else
                                    {
                                        System.Media.SoundPlayer player = new System.Media.SoundPlayer(uSistema.coreConfig.RutaSistema + @"/Sounds/gong.wav");
                                        player.Play();
                                        espera = 3000;
                                    }

                                    // The photo control binds to the student but is made visible
                                    // only when the person has a photograph; otherwise its
                                    // visibility is left unchanged.
                                    fotografia.DataContext = alumno;
                                    if (alumno.Persona.fotografia != null)
                                    {
                                        fotografia.Visibility = Visibility.Visible;
                                    }
                                    // hideFoto and the timestamp are set before the new thread
                                    // starts, so its loop begins with a fresh espera window.
                                    hideFoto = false;
                                    momentoUltimoLog = DateTime.Now;
                                    threadHideFoto = new Thread(() => hideFotoDelegate(hideFotoInvoker));
                                    threadHideFoto.Start();
                                    Thread.Sleep(50);
                                    // The display is cleared only after a successful entry; failed
                                    // entries stay on screen for correction.
                                    visor.Password = "";
                                    visor.Focus();
                                }
                                else
                                {
                                    SystemSounds.Hand.Play();
                                }
                            }
                            else if(visor.Password.Trim() == uSistema.coreConfig.CodigoSalida)
                                this.Close();
                            else SystemSounds.Hand.Play();
                        }
                        else SystemSounds.Hand.Play();
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Hides the photo and clears the notice on the UI thread. When called from the hide
        /// thread, it re-runs itself through the dispatcher with Invoke, which blocks that thread
        /// until the UI work is done.
        /// </summary>
        private void hideFotoInvoker() 
        {
            if (this.Dispatcher.CheckAccess()) {
                // A newer entry clears hideFoto while its photo is up: a hide queued before it is dropped.
                if (!hideFoto) return;
                fotografia.Visibility = Visibility.Hidden;
                Anuncio.Text = "";
            }
            else
            {
                fotografia.Dispatcher.Invoke(new Action(() => hideFotoInvoker()));
            }
        }
      
        /// <summary>
        /// Signature of the callback that hideFotoDelegate runs when its wait ends.
        /// </summary>
        public delegate void delegadoHideFotoInvoker();


        /// <summary>
        /// Runs on the background thread and polls every 200 ms until a key press sets hideFoto or
        /// espera ms have passed since momentoUltimoLog, then hides the photo. For example, an
        /// entry at time T with espera 5000 leaves the loop at the first check after T + 5000 ms,
        /// so the photo disappears up to about 200 ms late.
        /// </summary>
        private void hideFotoDelegate(delegadoHideFotoInvoker invoker)
        {            
            while (hideFoto == false && momentoUltimoLog.AddMilliseconds(espera) > DateTime.Now)
            {
                Thread.Sleep(200);
            }
            // hideFotoInvoker hides only while hideFoto is true, so the flag is set here before
            // the call.
            hideFoto = true;
            invoker();
        }


        /// <summary>
        /// Plays a fixed melody of seven 125 ms beeps with pauses between them. Console.Beep and
        /// Thread.Sleep both block, so the calling thread is held for about 1.7 s (875 ms of tones
        /// plus 792 ms of pauses).
        /// </summary>
        private void marioBros()
        {
            Console.Beep(659, 125);
            Console.Beep(659, 125);
            Thread.Sleep(125);
            Console.Beep(659, 125);
            Thread.Sleep(167);
            Console.Beep(523, 125);
            Console.Beep(659, 125);
            Thread.Sleep(125);
            Console.Beep(784, 125);
            Thread.Sleep(375);
            Console.Beep(392, 125);

        }

        /// <summary>
        /// Maps the physical Enter and Escape keys to the keypad by passing btn_PRESS a throwaway
        /// button named enter or cancel. Its empty Content fails the int parse, so the Name switch
        /// runs. Any other key only sets hideFoto.
        /// </summary>
        private void Window_KeyDown_wBotoneraModerna(object sender, KeyEventArgs e)
        {
            hideFoto = true;
            if (e.Key == Key.Return)
            {
                Button botonTecla = new Button();
                botonTecla.Name = "enter";
                botonTecla.Content = "";
                btn_PRESS(botonTecla, new RoutedEventArgs());
            }
            else
                if (e.Key == Key.Escape)
                {
                    Button botonTecla = new Button();
                    botonTecla.Name = "cancel";
                    botonTecla.Content = "";
                    btn_PRESS(botonTecla, new RoutedEventArgs());
                }
        }


    }
}
