// Il giorno della partenza.
Nour = Lo zaino è pronto. È pesante!
Majd = Hai preso il caricatore?
Nour = Sì, sì. E anche i «dolci di tua madre».
Nour = Il pullman parte tra dieci minuti.
Majd = Buon viaggio, Nour.
Nour = A stasera, da Atene!
-> END
