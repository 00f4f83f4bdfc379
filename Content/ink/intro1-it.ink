// Una settimana prima della partenza.
Nour = Majd, ho una novità.
Majd = Dimmi!
Nour = Parto la settimana prossima. Vado da mia zia a Budapest.
Majd = Da sola?
Nour = Sì. Un pullman, poi dei treni. Ti scriverò a ogni tappa.
WAIT 2s
Majd = Promesso?
Nour = Promesso.
-> END
