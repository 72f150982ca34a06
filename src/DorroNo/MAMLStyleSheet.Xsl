<?xml version="1.0" encoding="utf-8"?>
<!-- Turns a MAML message (faq or procedural), as MAMLParser prepares it, into an HTML page. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" encoding="utf-8" indent="yes"/>

  <xsl:template match="/">
    <html>
      <head>
        <meta http-equiv="X-UA-Compatible" content="IE=edge"/>
        <title><xsl:value-of select="(//title)[1]"/></title>
      </head>
      <body>
        <xsl:apply-templates/>
      </body>
    </html>
  </xsl:template>

  <!-- added by MAMLParser for the links, not shown -->
  <xsl:template match="solutionpath|xmlname|value|path|MessageId|command|linkUri"/>

  <xsl:template match="title">
    <h2><xsl:apply-templates/></h2>
  </xsl:template>

  <xsl:template match="para">
    <p><xsl:apply-templates/></p>
  </xsl:template>

  <xsl:template match="list">
    <ul><xsl:apply-templates/></ul>
  </xsl:template>

  <xsl:template match="steps">
    <ol><xsl:apply-templates/></ol>
  </xsl:template>

  <xsl:template match="listItem|step">
    <li><xsl:apply-templates/></li>
  </xsl:template>

  <xsl:template match="navigationLink">
    <a id="navigationLink{value}" name="{MessageId}" href="{path}{linkUri}"><xsl:apply-templates/></a>
  </xsl:template>

  <xsl:template match="glossaryEntryLink">
    <a id="glossaryEntryLink{value}" name="{MessageId}" href="{path}{linkUri}"><xsl:apply-templates/></a>
  </xsl:template>

  <xsl:template match="shellExecuteLink">
    <a id="shellExecuteLink{value}" name="{MessageId}" href="{path}{command}"><xsl:apply-templates/></a>
  </xsl:template>
</xsl:stylesheet>
