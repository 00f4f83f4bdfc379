/*
 * Builds a tall, centered column of credits inside a container, to be drawn once and then scrolled
 * by the credits screen. LoadContent walks two parallel arrays. For each entry it adds either a
 * logo picture or a bold heading, then a regular-font section text, and moves a running Y cursor
 * past every element it adds. After the loop it adds a large blank gap and a closing bold line. It
 * then resizes the container's bounds to the full laid-out height, which callers read after
 * Initialize.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using EMMA.ConversationScreen;

namespace EMMA.CreditsScreen
{
    class Credits : GameElementContainer
    {
        public Credits(Game game, Rectangle bounds) : base(game, bounds) { }

        protected override void LoadContent()
        {
            base.LoadContent();

            // Holds the text element just added so its height can be read once it is initialized;
            // the logo branches use their own locals instead.
            TextGameElement _lastElement;
            // Layout cursor. X is the horizontal center, used only by the logos with their
            // top-center anchor; text rows start at x 0 and wrap across the full width. Y grows as
            // each row is added.
            Point position = new Point(bounds.Width / 2, 0);
            Vector2 topCenter = new Vector2(0.5f, 0);
            // Entries are lookup keys for Constants.Get, except the three marker strings tested in
            // the loop, which draw a logo instead. Index i pairs with sections[i], so sections
            // must be at least as long as titles or the loop throws; both hold 43 entries.
            string[] titles = new string[]
            {
                "credits-distribution", "OBNOTRA_LOGO",
                "credits-game-design",
                "credits-story",
                "credits-interface",
                "credits-illustration",
                "credits-development",
                "credits-edito",
                "credits-production",
                "credits-music",
                "credits-sound",
                "credits-communication",
                "credits-qa", "credits-translation-en", "credits-translation-de", "credits-translation-es", "credits-translation-it",
                "credits-recording",
                "credits-nour-fr", "credits-nour-en", "credits-nour-de", "credits-nour-es", "credits-nour-it",
                "credits-jur",
                "credits-dalledor", "credits-dalledor-dirnum", "credits-dalledor-respweb", "credits-dalledor-progweb", "credits-dalledor-projweb", "credits-dalledor-adm", "credits-dalledor-social",
                "credits-monogame", "MONOGAME", "credits-ink", "INK",
                "credits-osm", "credits-emoji", "credits-font",
                "credits-playtest",
                "credits-thanks", "credits-journaux", "credits-lina",
                "credits-copyright"
            };
            // Drawn in the regular font under the title of the same index. An empty entry still
            // adds a text element and is followed by the same gap as any other section.
            string[] sections = new string[]
            {
                "", "",
                "Julien Ravel",
                "Hugo Lemaire & Julien Ravel",
                "Quartz",
                "Adrien Vasseur",
                "Remi Fontaine & Oscar Delmas",
                "Clara Benoit & Lina K.",
                "Julien Ravel (NorthLight), Sophie Carrel (Canal Ouest)",
                "Bruno Lacombe",
                "Quartz",
                "Elise Marchal",
                "Nadia Ferrand (Quiet Owls)",
                "Luc Perrin", "Greta Holm", "Diego Navarro Ruiz", "Marco Bellini", "Verso Localisation",
                "Yasmine Dali",
                "Anna Whitby", "Petra Langner", "Lucia Moreno", "Giulia Serra", "Camille Roussel",
                "",
                "Henri Dubreuil",
                "Claire Martel-Roy", "Sophie Carrel", "Victor Bernier, Olivier Tessier", "Mathis Gauthier", "Rima Haddad, Agnès Colin, Maëlle Riou",
                "", "", "", "",
                "", "", "",
                "Pascal Meunier, Samuel Aubry, Noé Girard, Kevin Brun, Damien Roche, Gaspard Leroux, Justine Ravel, MossyKite7, zelvo, Trelk, QuietPassenger, bramble22, pixo303, Antoine R, Solène, Louis-Arthur DUVIVIER, Mira, Fabien Morel, Kaelor, Laetitia \"Nyra\" Castel, Régis Vallet, Tiago Lima, Griffon, Odile Prevost, Cyril Nowak, Benoît Lagarde, Jérémie Aubry, Margot Tellier, Zoubidou, Estelle Brenner, Maxence Duclos, Karim Saad, Aurore Randria, Erwan Le Goff, Lionel Bastide, Quentin Rivet, Sylvain Hauser, Thibault Favier, TomK, Leïla Garnier, Inès Delorme, Pauline Versini, Alain R. Gauthier, Yves Kerbrat, Mathilde Peyron, Céline Doucet, Westpath, Léonie, Eva Montclair, A-L. Marchal, Solenn Le Bihan, Ana Ferreira, Cobaltwanderer, R. Benali, Arnaud Pelletier",
                "Youssef Al-Hadi, @KMoravec, Noémie Lenoir (Refuge 12), Gaspard Leroux, Harriet Lowe & the Quiet Owls, the K. family, Emre, Estelle & Tobu, Fabrice Olmeda, les indés FR (coucou le Slack), Irène Morel, Lise & Ombeline (<3), Jonas Eklund, Arthur de Valmont & Corentin Le Floch, Tarek Saad, Samir Idriss & Presskit(), Ian Stone, Jérémie Aubry",
                "", "", ""
            };

            // Each pass adds a title row (logo or bold text), then its section text, then a gap,
            // and moves position.Y past each one.
            for (short i = 0; i < titles.Length; ++i)
            {
                if (titles[i] == "INK")
                {
                    PictureGameElement inkLogo = new PictureGameElement(Game, "pictos/credits_inkLogo", position, new Point(Configuration.ToRatio(320) / 2, -1), topCenter);
                    // The logo is added and initialized before its Bounds height is read, so the
                    // next row starts right below it.
                    Add(inkLogo, -1);
                    inkLogo.Initialize();
                    position.Y += inkLogo.Bounds.Height;
                }
                else if (titles[i] == "MONOGAME")
                {
                    PictureGameElement monogameLogo = new PictureGameElement(Game, "pictos/credits_monogameLogo", position, new Point(Configuration.ToRatio(912) / 2, -1), topCenter);
                    Add(monogameLogo, -1);
                    monogameLogo.Initialize();
                    position.Y += monogameLogo.Bounds.Height;
                }
                else if (titles[i] == "OBNOTRA_LOGO")
                {
                    PictureGameElement obnotraLogo = new PictureGameElement(Game, "intro/Logo_Obnotra", position, new Point(Configuration.ToRatio(640) / 2, -1), topCenter);
                    Add(obnotraLogo, -1);
                    obnotraLogo.Initialize();
                    position.Y += obnotraLogo.Bounds.Height;
                }
                else
                {
                    // The key is resolved through Constants.Get and drawn in the bold credits
                    // font, wrapped to the container width.
                    Add(_lastElement = new CenteredWrappedTextGameElement(Game, Constants.Get(titles[i]),
                        new Point(0, position.Y), bounds.Width, Color.White,
                        null, (Game as TheGame).Fonts["Credits-Bold"], Configuration.GetFontSize("credits")));
                    _lastElement.Initialize();
                    position.Y += _lastElement.Bounds.Height;
                }

                // Runs after every branch, logo ones included, so each logo is also followed by
                // its section text, which is empty for all three markers.
                Add(_lastElement = new CenteredWrappedTextGameElement(Game, sections[i],
                    new Point(0, position.Y), bounds.Width, Color.White,
                    null, (Game as TheGame).Fonts["Credits"], Configuration.GetFontSize("credits")));
                _lastElement.Initialize();

                // The last section gets no trailing gap, so the blank space added after the loop
                // starts right below it.
                if (i < titles.Length - 1)
                {
                    position.Y += _lastElement.Bounds.Height + DayOfMessages.WithMargin(0) * 3;
                }
            }

            // Adds blank space as tall as the container's initial height, which is the credits
            // viewport passed in by CreditsScreen. This leaves roughly a screenful of empty space
            // before the closing line.
            position.Y += bounds.Height;
            Add(_lastElement = new CenteredWrappedTextGameElement(Game, Constants.Get("credits-thanks-for-playing"),
                new Point(0, position.Y), bounds.Width, Color.White,
                null, (Game as TheGame).Fonts["Credits-Bold"], Configuration.GetFontSize("credits")));
            _lastElement.Initialize();

            position.Y += _lastElement.Bounds.Height + 1;
            // The new height is the total laid-out height plus one row; CreditsScreen reads it
            // through Bounds to size its render targets.
            bounds.Size = new Point(bounds.Width, position.Y); // update container boundaries
        }
    }
}
