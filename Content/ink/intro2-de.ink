// Der Tag der Abreise.
Nour = Mein Rucksack ist gepackt. Er ist schwer!
Majd = Hast du dein Ladegerät dabei?
Nour = Ja, ja. Und die »Kuchen deiner Mutter« auch.
Nour = Der Bus fährt in zehn Minuten.
Majd = Gute Reise, Nour.
Nour = Bis heute Abend, aus Athen!
-> END
