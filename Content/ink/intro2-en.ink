// The day of departure.
Nour = My bag is packed. It's heavy!
Majd = Did you take your charger?
Nour = Yes, yes. And "your mother's cakes" too.
Nour = The bus leaves in ten minutes.
Majd = Safe travels, Nour.
Nour = Talk tonight, from Athens!
-> END
