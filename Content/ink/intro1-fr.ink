// Une semaine avant le départ.
Nour = Majd, j'ai une nouvelle.
Majd = Dis-moi !
Nour = Je pars la semaine prochaine. Je vais rejoindre ma tante à Budapest.
Majd = Toute seule ?
Nour = Oui. Un bus, puis des trains. Je t'écrirai à chaque étape.
ATTENDRE 2s
Majd = Promis ?
Nour = Promis.
-> END
