// Eine Woche vor der Abreise.
Nour = Majd, ich habe Neuigkeiten.
Majd = Erzähl!
Nour = Ich fahre nächste Woche los. Ich ziehe zu meiner Tante nach Budapest.
Majd = Ganz allein?
Nour = Ja. Ein Bus, dann Züge. Ich schreibe dir an jeder Station.
WAIT 2s
Majd = Versprochen?
Nour = Versprochen.
-> END
